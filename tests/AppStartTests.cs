using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CSApp.BC;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.ViewModels;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app started as the host starts it: on the headless platform, against the SQL Server
    /// stand-in in-process, with its own config.ini pointing at the stand-in.
    /// </summary>
    public sealed class AppStart : IDisposable
    {
        readonly SqlServerStandIn.Server server;
        readonly string home = Environment.GetEnvironmentVariable("HOME");
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "AppTests-" + Guid.NewGuid().ToString("N"));
        public csApp.App App { get; }
        public GlobalValue 公共 { get; }
        public int Port => server.Port;

        public AppStart()
        {
            server = new SqlServerStandIn.Server(0, Path.Combine(Dir, "sql"));
            server.Start();
            Exec("INSERT INTO Categories (CategoryName) VALUES (@p0); INSERT INTO Categories (CategoryName) VALUES (@p1)", "饮料", "零食");

            // The app's documents folder is HOME/Documents; its settings file lies in Photo there.
            Environment.SetEnvironmentVariable("HOME", Dir);
            Environment.SetEnvironmentVariable("STANDIN_PREFS", Path.Combine(Dir, "prefs"));
            Environment.SetEnvironmentVariable("STANDIN_DROPBOX", Path.Combine(Dir, "dropbox"));
            Directory.CreateDirectory(Path.Combine(Dir, "Documents", "Photo"));
            Settings();

            HeadlessPlatform.Init();
            Assembly.Load("csApp.Droid");
            csApp.App.类别表 = null; // static: as in a fresh process, not the last test class's app
            App = HeadlessPlatform.Start(() => new csApp.App());
            公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
            Wait(() => 公共.类别list != null, 10000);
        }

        /// <summary>Writes the app's config.ini: the stand-in's database as apptest, user t9, and the lines given.</summary>
        public void Settings(params string[] lines) =>
            File.WriteAllLines(Path.Combine(Dir, "Documents", "Photo", "config.ini"), new[]
            {
                "VER=1", "DSID=apptest", "DSUser=t9", "DSPassword=0", "COREID=",
                "IsLocalDB=true", "IP=127.0.0.1", "PORT=" + server.Port,
            }.Concat(lines));

        /// <summary>Runs SQL on the app's database, with the values as @p0, @p1, ...</summary>
        public void Exec(string sql, params object[] values) => Query(sql, values);

        public DataTable Query(string sql, params object[] values)
        {
            using (var con = new SqlConnection($"Data Source=127.0.0.1,{server.Port};Initial Catalog=apptest;User ID=sa;Password=x"))
            using (var cmd = new SqlCommand(sql, con))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                var table = new DataTable();
                new SqlDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        /// <summary>Logs in as the app's login does, adding the staff row t9 (every right) first.</summary>
        public void LogIn(string user = "t9", string password = "0")
        {
            if (Query("SELECT UserID FROM Config WHERE UserID = @p0", "t9").Rows.Count == 0)
                Exec("INSERT INTO Config (UserID, Password, EmployeName, Config, ReportDay, ReportMonth, ReportHide, OrderList, Sale_Product_Customer, Purchase_PricePurchase, CustomerPay, Vouchers)"
                    + " VALUES ('t9', '0', 'T9', 1, 1, 1, 1, 1, 1, 1, 1, 1)");
            公共.appSetting.DSUser = user;
            公共.appSetting.DSPassword = password;
            new UserEntryViewModel(null, null).登录Command.Execute(null);
            Wait(() => 公共.用户权限.已登录);
        }

        public NavigationPage Nav => (NavigationPage)((MainPage)App.MainPage).Detail;

        /// <summary>The element and all below it, parents first.</summary>
        public static IEnumerable<Element> All(Element e) => ((IElementController)e).LogicalChildren.SelectMany(All).Prepend(e);

        /// <summary>Waits for a page of type T on top of the stack.</summary>
        public static T Top<T>(NavigationPage nav) where T : Page
        {
            Assert.True(Wait(() => nav.CurrentPage is T), "expected " + typeof(T).Name);
            return (T)nav.CurrentPage;
        }

        /// <summary>Taps the menu entry once it is there, and gives its page back at its root.</summary>
        public T Menu<T>(string title) where T : Page
        {
            var menu = ((MainPage)App.MainPage).Master.FindByName<ListView>("ListViewMenu");
            Assert.True(Wait(() => menu.ItemsSource.Cast<HomeMenuItem>().Any(i => i.Title == title)));
            menu.NotifyRowTapped(menu.ItemsSource.Cast<HomeMenuItem>().ToList().FindIndex(i => i.Title == title), null);
            Assert.True(Wait(() => Nav.RootPage is T));
            Nav.PopToRootAsync();
            return Top<T>(Nav);
        }

        /// <summary>The picture as an image load reads it: from the stream the source gives, which it then closes.</summary>
        public static byte[] Load(ImageSource source)
        {
            using var stream = ((StreamImageSource)source).Stream(CancellationToken.None).Result;
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        /// <summary>Runs the test on the main thread's context; nothing an async handler throws may be lost.</summary>
        public static void OnMainThread(Action test)
        {
            var before = SynchronizationContext.Current;
            HeadlessPlatform.MainThread.Errors.Clear();
            SynchronizationContext.SetSynchronizationContext(HeadlessPlatform.MainThread);
            try { test(); }
            finally { SynchronizationContext.SetSynchronizationContext(before); }
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        /// <summary>Waits until done holds, or ms have passed; returns done().</summary>
        public static bool Wait(Func<bool> done, int ms = 5000)
        {
            for (int i = 0; i < ms / 20 && !done(); i++)
                Thread.Sleep(20);
            return done();
        }

        public void Dispose()
        {
            server.Stop();
            SqlConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("STANDIN_PREFS", null);
            Environment.SetEnvironmentVariable("STANDIN_DROPBOX", null);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    [Collection("MsSQL")]
    public class AppStartTests : IClassFixture<AppStart>
    {
        readonly AppStart start;
        public AppStartTests(AppStart start) => this.start = start;

        [Fact]
        public void Start_loads_the_categories_with_all_last()
        {
            Assert.Equal(new[] { "饮料", "零食", "全部类别" }, start.公共.类别list);
            Assert.Equal(-1, start.公共.类别IDlist.Last());
            Assert.Equal(start.公共.类别list.Count, start.公共.类别IDlist.Count);
        }

        [Fact]
        public void Main_page_shows_the_menu_for_a_logged_out_user()
        {
            var main = Assert.IsType<MainPage>(start.App.MainPage);
            var menu = Assert.IsType<MenuPage>(main.Master);
            var items = menu.FindByName<ListView>("ListViewMenu").ItemsSource.Cast<HomeMenuItem>();
            Assert.Equal(new[] { "主页", "查询", "登录", "设置", "关于" }, items.Select(i => i.Title));
            Assert.IsType<HomePage>(((NavigationPage)main.Detail).CurrentPage);
        }

        [Fact]
        public void Each_menu_entry_opens_its_page()
        {
            var main = (MainPage)start.App.MainPage;
            var list = main.Master.FindByName<ListView>("ListViewMenu");
            var items = list.ItemsSource.Cast<HomeMenuItem>().ToList();
            var context = HeadlessPlatform.MainThread;
            context.Errors.Clear();
            var before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                foreach (var item in items.Skip(1).Append(items[0]))
                {
                    main.IsPresented = true;
                    list.NotifyRowTapped(items.IndexOf(item), null);
                    // The login entry leads to the home page, where the user logs in.
                    var expected = item.Id == MenuItemType.Login ? typeof(HomePage) : item.PageType;
                    AppStart.Wait(() => !main.IsPresented && ((NavigationPage)main.Detail).CurrentPage.GetType() == expected, 2000);
                    Assert.IsType(expected, ((NavigationPage)main.Detail).CurrentPage);
                    Assert.False(main.IsPresented);
                }
                Thread.Sleep(500);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
            Assert.Empty(context.Errors);
        }

        [Fact]
        public void FilterManager_lists_the_FSLib_filters_sorted()
        {
            var filters = FilterManager.EnumFilters();
            Assert.Equal(
                new[] { "AnalysisHue", "FilterFuga", "FilterInvert", "FilterPiyo", "FilterSilver", "FilterSilverAvg", "FilterStyleBlueSky" },
                filters.Select(f => f.Instance.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(filters, f => Assert.Equal(f.Instance.GetType().Name.StartsWith("Analysis") ? FilterType.Analysis
                : f.Instance is FSLib.IFilter3D ? FilterType.Filter3D : FilterType.Filter2D, f.FilterType));
            Assert.Equal(filters.Select(f => f.ToString()).OrderBy(s => s, StringComparer.CurrentCulture), filters.Select(f => f.ToString()));
        }
    }
}
