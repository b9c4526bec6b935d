/*
 * Backs the supplier list by loading SuppliersLite rows whose company name contains the search
 * text, reloading on construction, on every non-null text change and when the entry page sends the
 * supplier-selected message. Selecting a supplier pushes an entry page bound to it. Save and
 * delete act on the current supplier object and then reload the list. A search asked for while one
 * runs is run once that one ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DORVOLIO.Models;
using DORVOLIO.Models.Entity;
using Microsoft.Extensions.DependencyInjection;
using FreeSql;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using DORVOLIO.Services;
using csApp.Models;
using System;
using GalaSoft.MvvmLight.Messaging;

namespace DORVOLIO.ViewModels
{
    public class SuppliersViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        private bool isEnabledPrimaryButton;

        private bool showPopup = false;


 
        private List<SuppliersLite> _suppliersList;
        private SuppliersLite _supplier;
        private string _searchText;
        private RelayCommand showSenderWindow;
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Sends a supplier with ID 0 through the MvvmLight messenger under the "ViewAlert" token;
        /// whatever registers for that token handles it.
        /// </summary>
        public RelayCommand AddCommand { get; set; } = new RelayCommand(() =>
        {
            Messenger.Default.Send(new SuppliersLite() { SupplierID = 0 }, "ViewAlert");
        });


        /// <summary>
        /// The supplier being added or edited; save and delete both act on this object.
        /// </summary>
        private SuppliersLite objSuppliersLite = new SuppliersLite();

        public SuppliersViewModel(INavigation navigation)
        {
            Title = "供应商";
            Navigation = navigation;
            _fsql = 公共.fsql;
            IsEnabledPrimaryButton = 公共.用户权限.Sale_Product_Customer;
            // The first search starts before the subscription below is made.
            搜索();
            // A supplier saved or chosen on the entry page shows in the list.
            MessagingCenter.Subscribe<csApp.Views.SupplierEntryPage, string[]>(this, 常量.MsgType.SelectSupplier.ToString(), (sender, arg) => 搜索());
        }

        public bool IsEnabledPrimaryButton
        {
            get => isEnabledPrimaryButton;
            set => SetProperty(ref isEnabledPrimaryButton, value);
        }


        /// <summary>
        /// 是否显示 Popup
        /// </summary>
        public bool ShowPopup
        {
            get => showPopup;
            set => SetProperty(ref showPopup, value);
        }


        /// <summary>
        /// 关闭 Popup
        /// </summary>
        public RelayCommand DisappearingCommand { get; set; }

        public List<SuppliersLite> SuppliersList
        {
            get => _suppliersList;
            set => SetProperty(ref _suppliersList, value);
        }

        public SuppliersLite Supplier
        {
            get => _supplier;
            set
            {
                SetProperty(ref _supplier, value);
                // A null selection opens nothing, so the list can be deselected without
                // navigating.
                if (_supplier == null)
                    return;
                打开新窗口0();
            }
        }

        /// <summary>
        /// Every non-null change runs a query, once per keystroke; a change made while a query
        /// runs is searched once that query ends.
        /// </summary>
        public override string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                // Null skips the search, while an empty string searches and returns every
                // supplier.
                if (_searchText == null)
                    return;
                Console.WriteLine("输入的文字 : " + _searchText);

                搜索();
            }
        }


        private bool 再查;
        public override async void 搜索( )
        {
            if (IsRefreshing) { 再查 = true; return; }
            IsRefreshing = true;

            try
            {
                // With null or empty text, WhereIf adds no condition; otherwise the company name
                // must contain the text.
                SuppliersList = await _fsql.Select<SuppliersLite>()
                                    .WhereIf(SearchText != null && SearchText != "",
                                               a => a.CompanyName.Contains(SearchText)).ToListAsync();

                Console.WriteLine("搜索结果 : " + SuppliersList.Count.ToString());
            }
            finally
            {
                // Reset in a finally block, so a failed query does not block later searches.
                IsRefreshing = false;
            }
            // The flag is cleared before the rerun, so the rerun is not itself rejected.
            if (再查) { 再查 = false; 搜索(); }
        }
        /// <summary>
        /// 用户按下关闭Popup
        /// </summary>
        private void ClosePopup()
        {
            ShowPopup = false;
        }


        private void AddNewSupplier()
        {
            // A fresh object with ID 0 stands for a new supplier.
            objSuppliersLite = new SuppliersLite();
            objSuppliersLite.SupplierID = 0;
            ShowPopup = true;
        }

        private async Task SaveSupplier()
        {
            ShowPopup = false;
            // The popup closes before the save, and FreeSql picks insert or update from the
            // object's key.
            await _fsql.GetRepository<SuppliersLite>().InsertOrUpdateAsync(objSuppliersLite);
            搜索();
        }

        private void EditSupplier(SuppliersLite supplier)
        {
            objSuppliersLite = supplier;
            ShowPopup = true;
        }

        private async Task DeleteSupplier()
        {
            ShowPopup = false;
           // Deletes the row matching the current supplier object, then reloads the list.
           await _fsql.Delete<SuppliersLite>().Where(objSuppliersLite).ExecuteAffrowsAsync();
            搜索();
        }

        public RelayCommand ShowSenderWindow
        {
            get
            {
                // Created on first read and reused after that, unless the setter replaces it.
                if (showSenderWindow == null)
                {
                    showSenderWindow = new RelayCommand(() =>
                    {
                        ExcuteShowSenderWindow();
                    });
                }

                return showSenderWindow;
            }
            set { showSenderWindow = value; }
        }


        private void ExcuteShowSenderWindow()
        {
            new csApp.Views.SupplierEntryPage();
        }


        public async void 打开新窗口0()
        {
            // Navigation runs on the thread that selected the supplier, the main thread.
            await 打开新窗口();
        }
        #region 打开新窗口

        /// <summary>
        ///回调
        /// </summary>
        public Func<BaseViewModel, Task> OnNavigationRequest { get; set; }

        public async Task NavigateTo<TViewModel>(TViewModel targetViewModel)
            where TViewModel : BaseViewModel
        {
            // With no callback set, a navigation request does nothing.
            if (OnNavigationRequest != null)
            {
                await OnNavigationRequest(targetViewModel);
            }
        }
        public async Task 打开新窗口()
        {
            // The entry page gets the selected object itself as its binding context, so edits
            // there change the same instance shown in the list.
            await Navigation.PushAsync(new csApp.Views.SupplierEntryPage { BindingContext = Supplier });
        }
        #endregion
    }
}
