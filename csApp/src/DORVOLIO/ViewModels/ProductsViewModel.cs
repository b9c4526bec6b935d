/*
 * Backs a product list page by building a query from the search text and the chosen category,
 * loading the matching Products, and setting each item's PIC either at once or after a background
 * photo sync. Searches come from the category picker, a scanned barcode, the constructor when
 * loading all products is on, and an edit message from the entry page, and all of them go through
 * 搜索 into 初始化. For a logged-in user, taps on lists from the same navigation stack push an entry
 * page for the tapped item, and the add command pushes an empty one. A logout message from its own
 * page removes the subscriptions.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using FreeSql;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static DORVOLIO.Models.Categories;
using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class ProductsViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        #region 属性
        /// <summary>
        /// 列表框数据
        /// </summary>
        private List<Products> items;
        public List<Products> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }
        public INavigation Navigation { get; set; }
        public string 子目录 { get; } = "Product";
        public ICommand 新加按钮 { get; }


        /// <summary>
        /// One sync object is shared by all the background photo downloads this view model starts.
        /// </summary>
        SyncDropBox syncDropBoxWithEvent = new SyncDropBox();

        private string _扫描结果;

        public string[] 状态List { get; }
        public Categories 选择类别 { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 构建
        /// </summary>
        public ProductsViewModel(INavigation navigation)
        {
            Navigation = navigation;
            // The title depends on the login state at construction.
            Title = 公共.用户权限.已登录 ? "商品" : "查询";

            Items = new List<Products>();
            状态List = MarketingNO.状态List;

            新加按钮 = new Command(() => 新加());


            //加载所有商品
            if (公共.appSetting.LoadAllProduct)
            {
                // Inside this block the condition is true, so the search text becomes "**".
                SearchText = 公共.appSetting.LoadAllProduct ? "**" : "";
                搜索();
            }

            // The tap handler acts only on taps from its own page's navigation stack: the menu's
            // list and the home page's list can be open at once.
            if (公共.用户权限.已登录)
            {
                MessagingCenter.Subscribe<ListViewItemTappedBehavior, Products>(this, MsgType.ItemTapped.ToString(), async (sender, arg) =>
                {
                    if (!同栈(sender.Navigation, Navigation)) return;
                    await Navigation.PushAsync(new csApp.Views.ProductEntryPage(arg));
                });
            }

            // An edited product is searched again by its barcode, so the list reloads with that
            // text.
            MessagingCenter.Subscribe<ProductEntryViewModel, Products>(this, MsgType.EditProduct.ToString(), (sender, arg) =>
            {
                SearchText = arg.条码;
                搜索();
            });


            // The logout message from its own ProductsPage removes all three subscriptions,
            // including its own, so a later view model instance does not get them twice.
            MessagingCenter.Subscribe<csApp.Views.ProductsPage>(this, MsgType.注销.ToString(), (sender) =>
            {
                // Only the logout from the page on this view model's own navigation stack
                // unsubscribes; messages from other ProductsPage instances are ignored.
                if (sender.Navigation != Navigation) return;
                MessagingCenter.Unsubscribe<ListViewItemTappedBehavior, Products>(this, MsgType.ItemTapped.ToString());
                MessagingCenter.Unsubscribe<ProductEntryViewModel, Products>(this, MsgType.EditProduct.ToString());
                MessagingCenter.Unsubscribe<csApp.Views.ProductsPage>(this, MsgType.注销.ToString());
            });
        }



        public override void 搜索()
        {
            初始化();
        }

        /// <summary>
        /// -1 means no category is chosen; together with empty search text it makes 初始化 clear the
        /// list.
        /// </summary>
        private int pickerCategorySelectedIndex = -1;

        public int PickerCategorySelectedIndex
        {
            get => pickerCategorySelectedIndex;
            set
            {
                // Every set runs a search, even when the value is unchanged.
                SetProperty(ref pickerCategorySelectedIndex, value);
                搜索();
            }
        }

        private async void 初始化()
        {
            // A search asked for while one runs is dropped, not queued.
            if (IsRefreshing) { return; }
            IsRefreshing = true;

            try
            {
                // Null search text counts as empty.
                string st = SearchText ?? "";
                //全局设置为输入即查询时，如果万全部为空，清空数据
                if (st == "" && PickerCategorySelectedIndex == -1)
                {
                    // Items is set to null rather than an empty list, and the return skips the
                    // photo handling; the finally block still clears IsRefreshing.
                    Items = null;
                    return;
                }
                else
                {
                    string where = "";
                    if (PickerCategorySelectedIndex != -1)
                    {
                        // The picker index is mapped to a category ID through a parallel list, and
                        // an ID of -1 adds no filter. For example, index 2 holding ID 7 gives "
                        // and CategoryID=7".
                        int cat = 公共.类别IDlist[PickerCategorySelectedIndex];
                        if (cat != -1)
                        {
                            where = $" and CategoryID={cat}";
                        }
                    }

                    Items = await 全局Pos.商品查询Async(st, false, where);
                }

                if (公共.appSetting.AutoDownloadPhoto)
                {
                    foreach (var item in Items)
                    {
                        //已下载，显示照片
                        if (File.Exists(Path.Combine(公共.FolderPath, 公共.appSetting.DSID, 子目录, item.编号 + ".jpg")))
                        {
                            item.PIC = item.编号;
                        }
                        //自动下载照片并异步显示
                        else
                        {
                            // Each missing photo starts its own task, and the loop does not wait
                            // for it. PIC is set later, and only when the sync returns 1.
                            Task.Run(async () =>
                            {
                                string 编号 = item.编号;
                                string 条码 = item.条码;
                                if ((await syncDropBoxWithEvent.StartSyncDropBoxOne(
                                        公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP", 公共.IsAndroid, null, 公共.fsql_dropbox, 编号, 条码)) == 1)
                                {
                                    item.PIC = item.编号;
                                }
                            });
                        }
                    }

                }
                else
                {
                    // Without auto download, PIC is set for every item whether or not its file
                    // exists.
                    foreach (var item in Items)
                    {
                        item.PIC = item.编号;
                    }
                }
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override string 扫描结果
        {
            get => _扫描结果;
            set
            {
                // A scan replaces the search text and starts a search at once.
                SetProperty(ref _扫描结果, value);
                SearchText = 扫描结果;
                搜索();
            }
        }


        private async void 新加()
        {
            // Adding needs a logged-in user; otherwise the command does nothing.
            if (公共.用户权限.已登录)
            {
                await Navigation.PushAsync(new csApp.Views.ProductEntryPage(new Models.Products()));
            }
        }
        #endregion
    }
}
