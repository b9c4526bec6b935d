/*
 * A base view model that raises property-change notifications for data binding and holds refresh,
 * busy and title state. It also gets shared services from the application's service provider as
 * each instance is built. Both the search command and a change to SearchText lead to 搜索.
 * SearchText only triggers it when auto-search is on and reset is off. By default 搜索 runs 初始化0,
 * which shows the refresh indicator for about two seconds, so derived view models override either
 * one to do real work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using DORVOLIO.Models;
using DORVOLIO.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isRefreshing = false;
        bool isBusy2 = false;
        public IFreeSql _fsql;
        public bool _reset = false;
        public bool _autosearch = false;
        string title = string.Empty;
        private string _searchText;

        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        public System.Windows.Input.ICommand 搜索Command { get; }

        /// <summary>
        /// Resolved from csApp.Startup.serviceProvider when each instance is built, so that
        /// provider must exist before any view model is created; GetRequiredService throws if the
        /// service is not registered.
        /// </summary>
        public  IDBConnector 连接 { get; set; } = csApp.Startup.serviceProvider.GetRequiredService<IDBConnector>();

        public  GlobalValue 公共 { get; set; } = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();

        public readonly IPos 全局Pos = csApp.Startup.serviceProvider.GetRequiredService<IPos>();

        /// <summary>True when two pages' navigations are one stack: they share its root page.</summary>
        protected static bool 同栈(INavigation 来源, INavigation 本栈) => 来源.NavigationStack.FirstOrDefault() == 本栈.NavigationStack.FirstOrDefault();

        public BaseViewModel()
        {
            搜索Command = new Xamarin.Forms.Command(() => {
                搜索(); });
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { SetProperty(ref isRefreshing, value); }
        }

        public bool IsBusy2
        {
            get => isBusy2;
            set { SetProperty(ref isBusy2, value); }
        }

        public string Title
        {
            get => title;
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// type's default equality; otherwise stores it, runs onChanged before notifying, and
        /// returns true so callers act only on real changes.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual string SearchText
        {
            get { return _searchText; }
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    // Setting the text to null still notifies bindings but never starts a search.
                    if (SearchText == null)
                        return;
                    Console.WriteLine(this.Title + " 输入的文字 : " + SearchText);
                    // Example: with _autosearch true and _reset false, each changed keystroke
                    // calls 搜索; setting _reset true lets code change the text without searching.
                    if (_reset == false && _autosearch == true)
                    {
                        搜索();
                    }
                }
            }
        }

        public virtual void 搜索()
        {
            初始化0();
        }

        /// <summary>
        /// Being async void, it returns to its caller at the await, and the caller gets no task to
        /// wait on.
        /// </summary>
        public virtual async void 初始化0()
        {
            IsRefreshing = true;
            // The sleep runs on a thread-pool thread, so the UI thread stays free while
            // IsRefreshing is true.
            await System.Threading.Tasks.Task.Run(() => {
                Thread.Sleep(2000);
            });
            IsRefreshing = false;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local keeps it from becoming null between the check and the
            // call if a subscriber is removed.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
