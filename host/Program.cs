// The Android host's part, headless: starts the SQL Server stand-in, points the app's settings at it,
// starts the app and prints what its main page shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DORVOLIO.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The app keeps its files (photos, config.ini, the local database) under its documents
            // folder; here that is a folder of its own under the temp folder.
            var home = Path.Combine(Path.GetTempPath(), "csapp-host");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("STANDIN_PREFS", Path.Combine(home, "prefs"));
            if (Environment.GetEnvironmentVariable("STANDIN_DROPBOX") == null)
                Environment.SetEnvironmentVariable("STANDIN_DROPBOX", Path.Combine(home, "dropbox"));

            var server = new SqlServerStandIn.Server(0, Path.Combine(home, "sqlserver"));
            server.Start();
            Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}");

            HeadlessPlatform.Init();
            Assembly.Load("csApp.Droid");
            var prefs = DependencyService.Get<IPreferences>();
            prefs.Set("IsLocalDB", true);
            prefs.Set("IP", "127.0.0.1");
            prefs.Set("PORT", server.Port.ToString());

            var app = HeadlessPlatform.Start(() => new csApp.App());

            var 公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
            for (int i = 0; i < 300 && 公共.类别list == null; i++)
                Thread.Sleep(100);

            var main = (MasterDetailPage)app.MainPage;
            var menu = main.Master.FindByName<ListView>("ListViewMenu");
            Console.WriteLine($"{main.GetType().Name}: menu {main.Master.Title}");
            foreach (var item in menu.ItemsSource.Cast<DORVOLIO.Models.HomeMenuItem>())
                Console.WriteLine($"  {item.Title}");
            var detail = ((NavigationPage)main.Detail).CurrentPage;
            Console.WriteLine($"{detail.GetType().Name}: {detail.Title}");
            Console.WriteLine("类别: " + (公共.类别list == null ? "(none)" : string.Join(", ", 公共.类别list)));

            server.Stop();
            return 公共.类别list == null ? 1 : 0;
        }
    }
}
