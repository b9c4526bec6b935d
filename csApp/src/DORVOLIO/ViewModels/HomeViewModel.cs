/*
 * Runs the home screen. It shows or hides feature buttons from the login state and rights in
 * 公共.用户权限, and offers commands for login, cache sync, page navigation and turning NFC on or off.
 * The constructor wires the commands, may log in and sync at once as 公共.appSetting says, sets the
 * shared 公共.rowHeight from the screen size, and subscribes to MessagingCenter messages from
 * HomePage, MenuPage and two auth view models. When HomePage appears, 决策显示 recomputes the flags
 * and starts NFC; when it disappears, or another page is pushed, the tag handler is detached. Tags
 * are read as kind:payload text.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Plugin.NFC;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Shows the employee name in upper case when logged in, otherwise the login prompt. The
        /// constructor, 登录, 登录后 and 决策显示 all recompute it.
        /// </summary>
        private string btnUserText = string.Empty;
        public string BtnUserText
        {
            get => btnUserText;
            set { SetProperty(ref btnUserText, value); }
        }
        /// <summary>
        /// The visibility flags start in the logged-out state (login shown, features hidden) until
        /// 决策显示 sets them from 公共.用户权限.
        /// </summary>
        private bool loginIsVisible = true;
        public bool LoginIsVisible
        {
            get => loginIsVisible;
            set { SetProperty(ref loginIsVisible, value); }
        }
        private bool saleIsVisible = false;
        public bool SaleIsVisible
        {
            get => saleIsVisible;
            set { SetProperty(ref saleIsVisible, value); }
        }
        private bool clientsIsVisible = false;
        public bool ClientsIsVisible
        {
            get => clientsIsVisible;
            set { SetProperty(ref clientsIsVisible, value); }
        }
        private bool stockIsVisible = false;
        public bool StockIsVisible
        {
            get => stockIsVisible;
            set { SetProperty(ref stockIsVisible, value); }
        }
        private bool reportIsVisible = false;
        public bool ReportIsVisible
        {
            get => reportIsVisible;
            set { SetProperty(ref reportIsVisible, value); }
        }
        private bool report2IsVisible = false;
        public bool Report2IsVisible
        {
            get => report2IsVisible;
            set { SetProperty(ref report2IsVisible, value); }
        }
        private bool reportSelectPageIsVisible = false;
        public bool ReportSelectPageIsVisible
        {
            get => reportSelectPageIsVisible;
            set { SetProperty(ref reportSelectPageIsVisible, value); }
        }

        public ICommand 更新缓存Command { get; }
        public ICommand 登录Command { get; }
        public ICommand NavigateCommand { get; private set; }
        public ICommand NFC开启Command { get; private set; }
        private bool _NFCIsEnabled;
        /// <summary>
        /// Records whether Current_OnMessageReceived is attached to CrossNFC, so it is not attached
        /// twice. A C# handler added twice runs twice for each tag.
        /// </summary>
        private bool isSubscribeEvents;
        public bool NFCIsEnabled
        {
            get => _NFCIsEnabled;
            set { SetProperty(ref _NFCIsEnabled, value); }
        }

        /// <summary>
        /// Also serves as the toggle state: equal to ALERT_TITLE means not listening, and "NFC开"
        /// means listening on non-iOS platforms.
        /// </summary>
        private string _NFCTxt = "NFC";
        public string NFCTxt
        {
            get => _NFCTxt;
            set { SetProperty(ref _NFCTxt, value); }
        }
        /// <summary>
        /// Set to 2 when logged in and to 1 otherwise.
        /// </summary>
        private int nfcrow = 2;
        public int NFCRow
        {
            get => nfcrow;
            set { SetProperty(ref nfcrow, value); }
        }
        private bool _BTIsEnabled = false;
        public bool BTIsEnabled
        {
            get => _BTIsEnabled;
            set { SetProperty(ref _BTIsEnabled, value); }
        }
        public bool ChkReadOnly { get; set; }

        private int btrow = 3;
        public int BTRow
        {
            get => btrow;
            set { SetProperty(ref btrow, value); }
        }

        public const string ALERT_TITLE = "NFC";
        public ICommand 标签打印Command { get; private set; }
        public HomeViewModel(INavigation navigation)
        {
            Navigation = navigation;
            Title = "中讯Core";
            BtnUserText = 公共.用户权限.已登录 ? 公共.用户权限.EmployeName.ToUpper() : "登录";
            NFCRow = 公共.用户权限.已登录 ? 2 : 1;
            更新缓存Command = new Command(()=> 更新缓存());
            登录Command = new Command(()=> {
                MessagingCenter.Send(this, MsgType.Login.ToString());
            });
            // On iOS the first branch runs on every press and NFCTxt is left unchanged, so each
            // press starts listening again. On other platforms presses alternate between start and
            // stop.
            NFC开启Command = new Command(()=> {
                if (NFCTxt.Equals(ALERT_TITLE) || Device.RuntimePlatform==Device.iOS)
                {
                    if (!isSubscribeEvents)
                        SubscribeEvents();
                    CrossNFC.Current.StartListening();
                    if (Device.RuntimePlatform != Device.iOS)
                        NFCTxt = "NFC开";
                }
                else
                {
                    CrossNFC.Current.StopListening();
                    NFCTxt = ALERT_TITLE;
                }
            });
            // 登录 and 更新缓存 are async void, so the constructor returns before they finish.
            if (公共.appSetting.Autologin)
                登录();
            if (公共.appSetting.UseCache)
                更新缓存();
            NavigateCommand = new Command<Type>((Type pageType) => 跳转功能页(pageType)
        );
            Double h;
            // WPF uses a fixed 500×820 size. Other platforms divide the physical pixels by
            // Density.
            h = Device.RuntimePlatform == Device.WPF ? 820 : DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            Double w;
            w = Device.RuntimePlatform == Device.WPF ? 500 : DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            // rowHeight is the smaller of width/3 and height/5.5, with height/5.5 floored at 100.
            // On WPF: 820/5.5 ≈ 149.1 and 500/3 ≈ 166.7, giving 149.1. On a 400×800 screen: 145.5
            // against 133.3, giving 133.3.
            var p = h / 5.5 > 100 ? h / 5.5 : 100;
            公共.rowHeight = w / 3 < p ? w / 3 : p;
            MessagingCenter.Subscribe<MenuPage, Type>(this, MsgType.跳转功能.ToString(), (sender, pageType) => 跳转功能页(pageType)
        );
            // Tags are handled only while the home page is shown: appearing starts NFC and
            // disappearing stops it.
            MessagingCenter.Subscribe<HomePage>(this, MsgType.OnAppearing.ToString(),
                        (sender) => { 决策显示(); });
            MessagingCenter.Subscribe<HomePage>(this, MsgType.OnDisappearing.ToString(),
                        (sender) => { 取消NFC(); });
            // Only Authent from these two senders is handled. The Authent that 登录 sends has
            // HomeViewModel as its sender, so it does not reach these handlers.
            MessagingCenter.Subscribe<ConfigAdvCoreIDViewModel>(this, MsgType.Authent.ToString(),
                        (sender) => { 登录后(); });
            MessagingCenter.Subscribe<UserEntryViewModel>(this, MsgType.Authent.ToString(),
                        (sender) => { 登录后(); });

            // Removes every subscription made above, this one included.
            MessagingCenter.Subscribe<HomePage>(this, MsgType.注销.ToString(), (sender) => {
                MessagingCenter.Unsubscribe<MenuPage, Type>(this, MsgType.跳转功能.ToString());
                MessagingCenter.Unsubscribe<HomePage>(this, MsgType.注销.ToString());
                MessagingCenter.Unsubscribe<HomePage>(this, MsgType.OnAppearing.ToString());
                MessagingCenter.Unsubscribe<HomePage>(this, MsgType.OnDisappearing.ToString());
                MessagingCenter.Unsubscribe<ConfigAdvCoreIDViewModel>(this, MsgType.Authent.ToString());
                MessagingCenter.Unsubscribe<UserEntryViewModel>(this, MsgType.Authent.ToString());
            });
            // Must be assigned before 获取首页布局, which uses it.
            _restService = new RestService();
            获取首页布局();
        }

        private void 登录后()
        {
            BtnUserText = 公共.用户权限.已登录 ? 公共.用户权限.EmployeName.ToUpper() : "登录";
        }

        /// <summary>
        /// The handler is detached first, so tags read on the pushed page are not handled here.
        /// pageType needs a public parameterless constructor and must derive from Page, or the call
        /// throws.
        /// </summary>
        private void 跳转功能页(Type pageType)
        {
            UnsubscribeEvents();
            Navigation.PushAsync((Page)Activator.CreateInstance(pageType));
        }
        private void 跳转功能页2(Page page)
        {
            UnsubscribeEvents();
            Navigation.PushAsync(page);
        }

        private async void 登录()
        {
            BtnUserText = "登录中...";
            IsRefreshing = true;
            // Only the first connection string for the configured COREID is used.
            var 连接串 = 连接.连接字符串2020(公共.appSetting.COREID)[0];
            await 全局Pos.用户登录(公共.appSetting.DSUser, 公共.appSetting.DSPassword, 连接串);
            if (公共.用户权限.已登录)
                决策显示();
            else
            {
                csApp.App.震动();
                await Application.Current.MainPage.DisplayAlert("ERROR", "登录不成功: " + 公共.用户权限.登录信息, "OK");
            }
            // Sent whether the login succeeded or failed.
            MessagingCenter.Send(this,  MsgType.Authent.ToString());
            BtnUserText =  公共.用户权限.已登录 ? 公共.用户权限.EmployeName.ToUpper() : "登录";
            IsRefreshing = false;
        }

        private async void 决策显示()
        {
            // The catch is empty. If an exception is thrown here, for example while HomeService is
            // still null before 获取首页布局 has finished, it is swallowed and the NFC setup below still
            // runs.
            try
            {
                NFCRow = 公共.用户权限.已登录 ? 2 : 1;

                BtnUserText = 公共.用户权限.已登录 ? 公共.用户权限.EmployeName.ToUpper() : "登录";
                LoginIsVisible = !公共.用户权限.已登录;
                SaleIsVisible = 公共.用户权限.已登录 && 公共.用户权限.Sale_Product_Customer;
                ClientsIsVisible = 公共.用户权限.已登录 && 公共.用户权限.Sale_Product_Customer;
                StockIsVisible = 公共.用户权限.已登录 && 公共.用户权限.Sale_Product_Customer;
                ReportIsVisible = 公共.用户权限.已登录 && 公共.用户权限.ReportDay;
                Report2IsVisible = 公共.用户权限.已登录 && 公共.用户权限.ReportHide;
                ReportSelectPageIsVisible = 公共.用户权限.已登录 && 公共.用户权限.ReportHide;
                // Logging in turns the product button on, but nothing here turns it off again.
                HomeService.BtnProductIsEnabled = 公共.用户权限.已登录 || HomeService.BtnProductIsEnabled;

            }
            catch (Exception)
            {
            }
            // Does nothing if the handler is already attached, and returns if NFC is not
            // available. If NFC is only disabled, the user is warned and the handler is still
            // attached.
            if (CrossNFC.IsSupported && !isSubscribeEvents)
            {
                if (!CrossNFC.Current.IsAvailable)
                    return;
                if (!CrossNFC.Current.IsEnabled)
                    await ShowAlert("NFC is disabled");
                SubscribeEvents();
                NFCIsEnabled = true;
                // On iOS, listening waits for NFC开启Command.
                if (Device.RuntimePlatform != Device.iOS)
                {
                    CrossNFC.Current.StartListening();
                    NFCTxt = "NFC开";
                }
            }
        }
        private void 取消NFC()
        {
            if (!CrossNFC.IsSupported)
                return;
            UnsubscribeEvents();
            CrossNFC.Current.StopListening();
            // Lets the next NFC开启Command press start listening again.
            NFCTxt = ALERT_TITLE;
        }
        void SubscribeEvents()
        {
            if (!CrossNFC.IsSupported)
                return;
            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            isSubscribeEvents = true;
        }

        void UnsubscribeEvents()
        {
            if (!CrossNFC.IsSupported)
                return;
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            isSubscribeEvents = false;
        }

        public const string MIME_TYPE = "application/es.rennono.core";

        async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            if (tagInfo == null)
            {
                await ShowAlert("No tag found");
                return;
            }

            var identifier = tagInfo.Identifier;
            // The identifier bytes become hex pairs joined by ':'; if the result is blank, the
            // title falls back to "Tag Info".
            var serialNumber = NFCUtils.ByteArrayToHexString(identifier, ":");
            var title = !string.IsNullOrWhiteSpace(serialNumber)
                ? $"Tag [{serialNumber}]"
                : "Tag Info";

            if (!tagInfo.IsSupported)
            {
                await ShowAlert("Unsupported tag (app)", title);
            }
            else if (tagInfo.IsEmpty)
            {
                await ShowAlert("Empty tag", title);
            }
            else
            {
                // Only the first record is read.
                var record = tagInfo.Records[0];
                GetMessage(record);
            }
        }

        async void GetMessage(NFCNdefRecord record)
        {
            // sp[0] is the card kind; it is the whole text when the text has no ':'.
            var sp = record.Message.Split(':');
            string msg = string.Empty;
            switch (sp[0])
            {
                case "员工卡":
                    msg = "使用" + sp[0] + "登录系统吗?";
                    if (await Application.Current.MainPage.DisplayAlert("提醒", msg, "确定", "取消"))
                    {
                        // After the user confirms, the page is pushed with the record, and then
                        // NFC stops and the handler is detached.
                        await Navigation.PushAsync(new UserProfilePage(record));
                        取消NFC();

                    }
                    break;
                case "商品卡":
                    // A bare "商品卡" has no code after the ':'.
                    msg = "扫码" + (sp.Length > 1 ? sp[1] : "");
                    // For "商品卡:A12" the alert reads "扫码A12".
                    await ShowAlert(msg, "提示");
                    break;
                default:
                    // For an unknown kind the full record text is shown.
                    msg = "不支持的卡:" + record.Message;
                    await ShowAlert(msg, "提示");
                    break;
            }
        }

        Task ShowAlert(
            string message,
            string title = null)
        {
            // A null or blank title falls back to ALERT_TITLE.
            return Application.Current.MainPage.DisplayAlert(string.IsNullOrWhiteSpace(title) ? ALERT_TITLE : title, message, "关闭");
        }



        private async void syncDropBox()
        {
            try
            {
                // 更新缓存 will not start another sync while IsBusy is true; Logger reports progress
                // starting from 0.
                公共.IsBusy = true;
                公共.Syncprogress = 0;

               SyncDropBox sd = new SyncDropBox();

                sd.SyncEventLog += Logger;

                sd.StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, "", "/APP",
                    Device.RuntimePlatform == Device.Android, null,
                    csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox);
                // The run has ended, also when it had no file to report.
                公共.IsBusy = false;
            }
            catch (Exception)
            {
                公共.IsBusy = false;
                // Any exception clears busy, asks the user to grant permissions and opens
                // CheckPermissionPage.
                await Application.Current.MainPage.DisplayAlert("请开启相应权限后返回重试本操作", null, "确定");
                await Navigation.PushAsync(new CheckPermissionPage());
            }
        }

        public void Logger(SyncObject info)
        {
            // Progress is processed files over total files; for example, 3 of 12 gives 0.25. An
            // event with nothing processed keeps the earlier value.
            if (info.已处理 > 0)
                公共.Syncprogress = (double)info.已处理 / info.总文件;
            公共.SyncInfo = info.info;
            // Busy clears at progress 1, and at the latest when the run ends.
            if (公共.Syncprogress == 1)
            {
                公共.IsBusy = false;
            }

        }

        private async void 更新缓存()
        {
            // Stops a second sync from overlapping a running one.
            if (公共.IsBusy)
            {
                await Application.Current.MainPage.DisplayAlert("上次同步进程还在进行中。", null, "确定");
                return;
            }
            csApp.App.初始化文件夹();

            syncDropBox();
        }

        public INavigation Navigation { get; set; }

        private DORVOLIO.Services.HomeService homeService;
        public DORVOLIO.Services.HomeService HomeService
        {
            get => homeService;
            set { SetProperty(ref homeService, value); }
        }

        RestService _restService;

        async void 获取首页布局()
        {
            string jsonpath = "https://pos.example/web/json/home.json";
            // An unreachable or empty home.json leaves the default layout.
            HomeService = await _restService.GetHomeServiceAsync(jsonpath) ?? new DORVOLIO.Services.HomeService();
            // The new HomeService object replaces the old one, so the login rule for the product
            // button is applied again.
            HomeService.BtnProductIsEnabled = 公共.用户权限.已登录 || HomeService.BtnProductIsEnabled;
        }

    }
}
