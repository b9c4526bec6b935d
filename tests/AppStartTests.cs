using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CSApp.BC;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.Services;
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

        public AppStart()
        {
            server = new SqlServerStandIn.Server(0, Path.Combine(Dir, "sql"));
            server.Start();
            using (var con = new SqlConnection($"Data Source=127.0.0.1,{server.Port};Initial Catalog=apptest;User ID=sa;Password=x"))
            using (var cmd = new SqlCommand("INSERT INTO Categories (CategoryName) VALUES (@a); INSERT INTO Categories (CategoryName) VALUES (@b)", con))
            {
                cmd.Parameters.AddWithValue("@a", "饮料");
                cmd.Parameters.AddWithValue("@b", "零食");
                con.Open();
                cmd.ExecuteNonQuery();
            }

            // The app's documents folder is HOME/Documents; its settings file lies in Photo there.
            Environment.SetEnvironmentVariable("HOME", Dir);
            Environment.SetEnvironmentVariable("STANDIN_PREFS", Path.Combine(Dir, "prefs"));
            Environment.SetEnvironmentVariable("STANDIN_DROPBOX", Path.Combine(Dir, "dropbox"));
            Directory.CreateDirectory(Path.Combine(Dir, "Documents", "Photo"));
            File.WriteAllLines(Path.Combine(Dir, "Documents", "Photo", "config.ini"), new[]
            {
                "VER=1", "DSID=apptest", "DSUser=t9", "DSPassword=0", "COREID=",
                "IsLocalDB=true", "IP=127.0.0.1", "PORT=" + server.Port,
            });

            HeadlessPlatform.Init();
            Assembly.Load("csApp.Droid");
            App = new csApp.App();
            HeadlessPlatform.Attach(App);
            App.SendStart();
            公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
            for (int i = 0; i < 200 && 公共.类别list == null; i++)
                Thread.Sleep(50);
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

    /// <summary>Collects what async void handlers throw, running each posted callback at once.</summary>
    sealed class CatchingContext : SynchronizationContext
    {
        public readonly List<Exception> Errors = new List<Exception>();

        public override void Post(SendOrPostCallback d, object state)
        {
            try { d(state); }
            catch (Exception e) { lock (Errors) Errors.Add(e); }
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
            var context = new CatchingContext();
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
                    for (int i = 0; i < 100 && (main.IsPresented || ((NavigationPage)main.Detail).CurrentPage.GetType() != expected); i++)
                        Thread.Sleep(20);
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
