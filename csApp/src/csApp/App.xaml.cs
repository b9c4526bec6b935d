/*
 * Starts the app and brings shared state into shape before the first page appears. The constructor
 * resolves GlobalValue, IDBConnector and IPos from Startup.serviceProvider and sets the photo
 * folder and platform flags. It then loads settings, creates the per-DSID folders, records device
 * details, and starts the database load through 初始化. Finally it shows MainPage and sends a
 * statistics request in the background. The steps depend on each other through GlobalValue:
 * FolderPath must exist before settings load, and appSetting must exist before the folder and
 * device steps read DSID or write UUID.
 */
using System;
using System.IO;

using DORVOLIO.Helpers;
using DORVOLIO.Services;
using System.Collections.Generic;

using Xamarin.Forms;
using csApp.LocalNotifications;
using Xamarin.Essentials;
using System.Diagnostics;
using System.Net.Http;
using csApp.Views;
using System.Text;
using DORVOLIO.Models;
using System.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace csApp
{
    public partial class App : Xamarin.Forms.Application
    {
        public App()
        {
            InitializeComponent();
            // Runs before any lookup below, since every service in this class is resolved through
            // Startup.serviceProvider.
            Startup.Init();


            DependencyService.Register<DORVOLIO.ViewModels.VmLocator>();

            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            var 连接 = Startup.serviceProvider.GetRequiredService<IDBConnector>();
            var 全局Pos = Startup.serviceProvider.GetRequiredService<IPos>();

            // Set first because 初始化设置项 reads config.ini under this path and 初始化文件夹 creates it.
            公共.FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Photo");
            公共.IsAndroid = Device.RuntimePlatform == Device.Android;

            // Only iOS versions whose string does not start with "9" get notifications
            // initialised, e.g. "9.3" is skipped and "14.2" is initialised.
            if (Device.RuntimePlatform == Device.iOS && !(DeviceInfo.VersionString.StartsWith("9")))  //升级IPHONE不支持ios9
            {
                DependencyService.Get<INotificationManager>().Initialize();
            }


            // Makes code-page encodings available through Encoding.GetEncoding, which the runtime
            // does not supply by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // On Android the page resizes when the soft keyboard opens instead of being covered.
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // swpub times the rest of the constructor and is stopped just before the final log
            // line.
            公共.swpub.Start();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine($"\r\nApp InitializeComponent 耗时:{公共.swpub.ElapsedMilliseconds}毫秒");
            // The order is required: settings give the DSID used for folder names, and 设备信息 writes
            // UUID into appSetting.
            初始化设置项();
            初始化文件夹();

            设备信息();


            // Takes the first entry returned for the configured COREID. Because IPos already holds
            // this string when 初始化 runs, the load there happens only because 类别表 is still null.
            string ConnectionString = 连接.连接字符串2020(公共.appSetting.COREID)[0];
            全局Pos.SetConnectionString(ConnectionString);
            // 初始化 is async void, so the constructor continues and assigns MainPage without waiting
            // for the database load.
            初始化(ConnectionString);


            Console.WriteLine($"\r\n***初始化2耗时:{公共.swpub.ElapsedMilliseconds}毫秒");
            DependencyService.Register<MockDataStore>();
            DependencyService.Register<ProductsPage>();
            MainPage = new MainPage();
            公共.swpub.Stop();
            Console.WriteLine($"\r\n***初始化完成耗时:{公共.swpub.ElapsedMilliseconds}毫秒");
            // Created unstarted and launched with Start, so the request runs on a pool thread and
            // its response is discarded.
            Task t = new Task(() =>
            {
                using (WebClient client = new WebClient())
                {
                    // Builds the header from version, build, UUID and DSID, e.g. version "1.2",
                    // build "34" and DSID "demo" give "AppCore;1.2.34;<UUID>;demo".
                    if (Device.RuntimePlatform != Device.WPF)
                        client.Headers["User-Agent"] = "AppCore;" + AppInfo.VersionString + "." + AppInfo.BuildString + ";" + 公共.appSetting.UUID + ";" + 公共.appSetting.DSID;
                    else
                        client.Headers["User-Agent"] = "AppCore;wpf";

                    client.DownloadString("https://pos.example/statistics/info");
                }
            });

            t.Start();
        }
        public static void 初始化设置项()
        {
            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            AppSetting appSetting = AppSetting.Create(Path.Combine(公共.FolderPath, "config.ini"), false);
            公共.appSetting = appSetting;

            // VER 0 marks settings not yet filled from preferences. Missing keys fall back to the
            // defaults shown, e.g. no stored DSID gives "demo". VER is then set to 1, so this
            // branch is skipped afterwards.
            if (公共.appSetting.VER == 0)
            {
                公共.appSetting.DSID = DependencyService.Get<IPreferences>().Get("DSID", "demo");
                公共.appSetting.DSUser = DependencyService.Get<IPreferences>().Get("DSUser", "t9");
                公共.appSetting.DSPassword = DependencyService.Get<IPreferences>().Get("DSPassword", "0");
                公共.appSetting.IsLocalDB = DependencyService.Get<IPreferences>().Get("IsLocalDB", false);
                公共.appSetting.IP = DependencyService.Get<IPreferences>().Get("IP", "192.168.1.100");
                公共.appSetting.PORT = DependencyService.Get<IPreferences>().Get("PORT", "1200");
                公共.appSetting.Autologin = DependencyService.Get<IPreferences>().Get("Autologin", false);
                公共.appSetting.UseCache = DependencyService.Get<IPreferences>().Get("UseCache", false);
                公共.appSetting.COREID = DependencyService.Get<IPreferences>().Get("COREID", "");
                公共.appSetting.VER = 1;
            }
        }

        public static void 初始化文件夹()
        {
            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            IDBConnector 连接 = Startup.serviceProvider.GetRequiredService<IDBConnector>();
            // Lowercases the DSID for the folder name, e.g. DSID "Demo" gives FolderPath/demo.
            // appSetting.DSID must be non-null here.
            公共.FolderPathDSID = Path.Combine(公共.FolderPath, 公共.appSetting.DSID.ToLower());

            // Assigned before the loop because 保存并同步WPF passes fsql_dropbox to the sync call.
            公共.fsql_dropbox = 连接.fsql_dropbox();

            if (!Directory.Exists(公共.FolderPath))
                Directory.CreateDirectory(公共.FolderPath);
            if (!Directory.Exists(公共.FolderPathDSID))
                Directory.CreateDirectory(公共.FolderPathDSID);

            List<string> 子目录list = new List<string>();
            子目录list.Add("Product");
            子目录list.Add("Category");
            子目录list.Add("User");
            子目录list.Add("Client");
            子目录list.Add("Supplier");

            // Only folders created on this pass get a "chk" file containing "1" and a sync call,
            // so existing folders cause no sync.
            foreach (var item in 子目录list)
            {
                if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, item)))
                {
                    Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, item));
                    File.WriteAllText(Path.Combine(公共.FolderPathDSID, item, "chk"), "1");
                    保存并同步WPF(Path.Combine(公共.FolderPathDSID, item, "chk"), item);
                    // Pauses 100 ms per new folder on the calling thread, up to 500 ms in the
                    // constructor for five new folders.
                    Thread.Sleep(100);
                }
            }
        }

        private static void 保存并同步WPF(string file, string 子目录 = "Product")
        {
            // A null file does nothing. Otherwise the subfolder is ensured and SyncDropBox
            // receives the root folder, DSID, subfolder, "/APP", the Android flag, the file and
            // fsql_dropbox.
            if (file == null) return;
            if (!Directory.Exists(Path.Combine(Startup.serviceProvider.GetRequiredService<GlobalValue>().FolderPathDSID, 子目录)))
                Directory.CreateDirectory(Path.Combine(Startup.serviceProvider.GetRequiredService<GlobalValue>().FolderPathDSID, 子目录 ?? Startup.serviceProvider.GetRequiredService<GlobalValue>().appSetting.DSID));
            new SyncDropBox().StartSyncDropBox(Startup.serviceProvider.GetRequiredService<GlobalValue>().FolderPath, Startup.serviceProvider.GetRequiredService<GlobalValue>().appSetting.DSID, 子目录, "/APP", Device.RuntimePlatform == Device.Android, new FileInfo(file), Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox);
        }


        /// <summary>
        /// Stays null until 初始化 succeeds, and 初始化 treats null as "not loaded yet".
        /// </summary>
        public static List<Categories> 类别表
        {
            get;
            set;
        }

        public static async void 初始化(string ConnectionString)
        {
            
            var 全局Pos = Startup.serviceProvider.GetRequiredService<IPos>();
            var DBC = Startup.serviceProvider.GetRequiredService<IDBConnector>();
            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            // Reloads when the connection string differs from the one IPos holds or no categories
            // are loaded yet.
            if (全局Pos.GetConnectionString() != ConnectionString || 类别表 == null)
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                公共.DBsqlVer = "";
                string? sver = await 全局Pos.初始化Async(ConnectionString);
                // On failure DBsqlVer stays "" and 类别表 stays null, so a later call with the same
                // string tries again.
                if (sver == null)  //连接或产品数据不存在
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("数据连接异常", "请进入配置界面重新设置", "OK");

                }
                else
                {
                    公共.DBsqlVer = sver;

                    类别表 = 全局Pos.Get类别表();

                    // Names and IDs are listed in the same order, so equal indexes match. The
                    // appended "全部类别" pairs with -1. For example, categories (3,"A") and (7,"B")
                    // give [A,B,全部类别] and [3,7,-1].
                    IEnumerable<int> idList = from myrow in 类别表
                                              select myrow.ID;
                    IEnumerable<string> query = from myrow in 类别表
                                                select myrow.类别;

                    公共.类别list = query.ToList();

                    公共.类别list.Add("全部类别");
                    公共.类别IDlist = idList.ToList();
                    公共.类别IDlist.Add(-1);
                    // A query object is built only after a successful load.
                    公共.fsql = freeSqlSqlserver连接(ConnectionString);
                }
                stopWatch.Stop();
                // Stored after both success and failure, so the next comparison uses this string.
                全局Pos.SetConnectionString(ConnectionString);
                Console.WriteLine($"\r\n*** async 初始化完毕,DBS:{公共.DBsqlVer} 耗时:{stopWatch.ElapsedMilliseconds}毫秒");

            }
        }

        public static IFreeSql freeSqlSqlserver连接(string connstr)
        {
            // Appends pool settings that keep at least one connection and limit connection
            // lifetime to 15 seconds. UseNoneCommandParameter(true) makes FreeSql put values into
            // SQL text instead of command parameters.
            return new FreeSql.FreeSqlBuilder()
                  .UseConnectionString(FreeSql.DataType.SqlServer, connstr + ";min pool size=1;connection lifetime=15", typeof(FreeSql.SqlServer.SqlServerProvider<>))
                  .UseNoneCommandParameter(true)

                  .Build();
        }

        private static async void 设备信息()
        {
            var 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
            公共.Identifier = DependencyService.Get<IIPAddressManager>().GetIdentifier();

            // WPF uses a fixed 820×700 screen size and "WPF" plus the identifier as UUID.
            if (Device.RuntimePlatform == Device.WPF)
            {
                公共.ScreenHeight = 820;
                公共.ScreenWidth = 700;
                公共.appSetting.UUID = ("WPF" + 公共.Identifier);
            }
            else
            {
                公共.ScreenHeight = DeviceDisplay.MainDisplayInfo.Height;
                公共.ScreenWidth = DeviceDisplay.MainDisplayInfo.Width;

                // Sets UUID to "<platform> <version> (<model>)" on a pool thread and logs idiom,
                // model and platform. Because the method is async void, the constructor may read
                // UUID before this finishes.
                Console.WriteLine(await Task.Run(() =>
                {
                    var device = DeviceInfo.Model;
                    var manufacturer = DeviceInfo.Manufacturer;
                    var deviceName = DeviceInfo.Name;
                    var version = DeviceInfo.VersionString;
                    var platform = DeviceInfo.Platform;
                    var idiom = DeviceInfo.Idiom;
                    var deviceType = DeviceInfo.DeviceType;
                    string s = $"{DeviceInfo.Platform} {DeviceInfo.VersionString} ({DeviceInfo.Model})";
                    公共.appSetting.UUID = (s);
                    return ($"设备信息 : {idiom} {device} {platform}");
                }));
            }
        }

        public static void 震动()
        {
            // WPF has no vibration. Other platforms get a default-length pulse followed by a 500
            // ms pulse.
            if (Device.RuntimePlatform == Device.WPF) return;
            Vibration.Vibrate();
            var duration = TimeSpan.FromMilliseconds(500);
            Vibration.Vibrate(duration);
        }


        protected override void OnStart()
        {
            Console.WriteLine("OnStart");
            检测网络断开();
            同步远端方法();
        }

        /// <summary>
        /// async void, so the platform does not wait for 收尾 to finish before the app sleeps.
        /// </summary>
        protected override async void OnSleep()
        {
            Console.WriteLine("OnSleep");
            await 收尾();
        }

        protected override void OnResume()
        {
            Console.WriteLine("OnResume");
            resumeWork();
        }
    }
}
