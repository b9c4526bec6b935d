/*
 * Lists clients found by a search text or, when opened with a client ID, by that ID, and opens
 * ClientEntryPage to view or add one. 初始化 fills Items and then sets each item's PIC, optionally
 * downloading missing photos from Dropbox first. The IsRefreshing flag keeps two loads from
 * overlapping. Taps arrive from ClientListViewItemTappedBehavior and saves from
 * ClientEntryViewModel through MessagingCenter, and a 注销 message from the ClientsPage removes all
 * three subscriptions.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp;
using csApp.Models;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ClientsViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        /// <summary>
        /// One SyncDropBox instance is reused for every single-photo download in 初始化.
        /// </summary>
        private SyncDropBox syncDropBoxWithEvent = new SyncDropBox();
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Set when the list was loaded by client ID; a later SelectClient then pops back instead
        /// of searching.
        /// </summary>
        private bool 是订单跳转;
        public ICommand 新加按钮 { get; }
        public string 子目录 { get; } = "Client";

        public ClientsViewModel(string 客户ID, INavigation navigation)
        {
            Navigation = navigation;
            Title = "客户";
            Items = new List<Clients>();

            新加按钮 = new Command(( ) =>
            {
                新加();
            });
            // With no ID and LoadAllProduct off, the list stays empty until a search.
            if (客户ID != null)
            {
                初始化(客户ID);
            }
            else if (公共.appSetting.LoadAllProduct)
            {
                // Inside this branch LoadAllProduct is true, so the search text is always "**".
                SearchText = 公共.appSetting.LoadAllProduct ? "**" : "";
                搜索();
            }

            // Each handler acts only on messages from its own page's navigation stack: the 客户
            // menu's list, an order's list and the order can be open at once.
            MessagingCenter.Subscribe<ClientListViewItemTappedBehavior, Clients>(this, csApp.Models.常量.MsgType.ItemTapped.ToString(), async (sender, arg) =>
            {
                if (!同栈(sender.Navigation, Navigation)) return;
                await Navigation.PushAsync(new ClientEntryPage(arg));
            });

            MessagingCenter.Subscribe<ClientEntryViewModel, string[]>(this, csApp.Models.常量.MsgType.SelectClient.ToString(), async (sender, arg) =>
            {
                if (!同栈(sender.Navigation, Navigation)) return;
                // When opened for an order, a chosen client closes this list. When opened from the
                // menu, the list is searched by the returned ID, arg[0], so it shows the saved
                // client.
                if (是订单跳转)
                {
                    await Navigation.PopAsync();

                }
                else
                {
                    SearchText = arg[0];
                    搜索();
                }

            });

            // On 注销 from its own ClientsPage, all three subscriptions are removed so the handlers
            // stop firing.
            MessagingCenter.Subscribe<ClientsPage>(this, csApp.Models.常量.MsgType.注销.ToString(), (sender) =>
            {
                if (sender.Navigation != Navigation) return;
                MessagingCenter.Unsubscribe<ClientListViewItemTappedBehavior, Clients>(this, csApp.Models.常量.MsgType.ItemTapped.ToString());
                MessagingCenter.Unsubscribe<ClientEntryViewModel, string[]>(this, csApp.Models.常量.MsgType.SelectClient.ToString());
                MessagingCenter.Unsubscribe<ClientsPage>(this, csApp.Models.常量.MsgType.注销.ToString());
            });
        }



        private List<Clients> items;
        public List<Clients> Items
        {
            get { return items; }
            set { SetProperty(ref items, value); }
        }


        public override void 搜索( )
        {
            初始化();
        }


        async private void 初始化(string 客户ID = null)
        {
            // A load requested while another runs is dropped, not queued. The finally below clears
            // the flag even on an early return or an exception.
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;
            try
            {
                string searchwords = SearchText ?? "";
                if (客户ID != null)
                {
                    Items = await 全局Pos.客户资料按ID查询Async(客户ID, false, "");
                    是订单跳转 = true;
                }
                else
                {
                    // An empty search clears the list instead of querying everything.
                    if (searchwords == "")
                    {
                        Items = null;
                    }
                    else
                    {
                        Items = await 全局Pos.客户查询Async(searchwords, false, "");
                    }
                }
                if (Items == null)
                {
                    return;
                }
                // PIC is set to the ID only once a local photo exists or a download reports a
                // nonzero result, so the binding reloads the picture at that moment.
                if (公共.appSetting.AutoDownloadPhoto)
                {
                    foreach (var item in Items)
                    {
                        // 检查文件是否存在
                        if (File.Exists(Path.Combine(公共.FolderPath, 公共.appSetting.DSID, 子目录, item.ID.ToString() + ".jpg")))
                        {
                            item.PIC = item.ID;
                        }
                        else
                        {
                            //开始异步加载,如果加载完毕则更新item.PIC 值触发xaml绑定
                            await Task.Run(async ( ) =>
                              {
                                  string 单个文件 = item.ID.ToString();
                                  int 结果 = await syncDropBoxWithEvent.StartSyncDropBoxOne(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP",
                                  Device.RuntimePlatform == Device.Android, null, Startup.serviceProvider.GetRequiredService<DORVOLIO.Services.GlobalValue>().fsql_dropbox, 单个文件);
                                  System.Console.WriteLine($"图片异步下载{结果}: {单个文件}");
                                  if (结果 != 0)
                                  {
                                      item.PIC = item.ID;
                                  }
                              });

                        }
                    }
                }
                else
                {
                    // Without auto-download, every item gets PIC set whether or not its photo file
                    // exists.
                    foreach (var item in Items)
                    {
                        item.PIC = item.ID;
                    }
                }
            }
            finally
            {
                IsRefreshing = false;
            }
          
        }

        private string _扫描结果;
        public override string 扫描结果
        {
            get
            {
                return _扫描结果;
            }
            set
            {
                // Every assignment re-searches, even when the scanned value equals the previous
                // one.
                SetProperty(ref _扫描结果, value);
                SearchText = 扫描结果;
                搜索();

            }
        }

        async private void 新加( )
        {
            await Navigation.PushAsync(new ClientEntryPage(new Clients()));
        }




    }




    /// <summary>
    /// Turns a ListView tap into an ItemTapped message whose sender is this behavior, so
    /// subscribers can read the list's Navigation from it.
    /// </summary>
    public class ClientListViewItemTappedBehavior : Behavior<ListView>
    {
        /// <summary>The list's navigation, so that only its own page's stack acts on a tap.</summary>
        public INavigation Navigation { get; private set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            Navigation = bindable.Navigation;
            bindable.ItemTapped += OnListViewItemTapped;
        }


        protected override void OnDetachingFrom(ListView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.ItemTapped -= OnListViewItemTapped;
        }

        void OnListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                // A tapped item that is not a Clients is sent as null.
                MessagingCenter.Send(this, csApp.Models.常量.MsgType.ItemTapped.ToString(), e.Item as Clients);
            }
        }
    }
}
