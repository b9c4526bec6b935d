/*
 * Exercises the settings pages and the about page through the fixture's shared app, reached with
 * start.Menu and Tap. Results are read from cell texts, from config.ini and the photo folders,
 * from collected alert titles and from console output. The constructor installs the headless main
 * thread and subscribes to alert messages. Dispose unsubscribes, clears the scan variable and pops
 * the shared navigation page back to its root, so the next test starts from the root. Printed
 * swaps Console.Out to capture what the device writes during an action.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using Host;
using Xamarin.Forms;
using Xunit;
using static Tests.AppStart;

namespace Tests
{
    /// <summary>The settings pages (ConfigPage, ConfigAdvPage, ConfigAdvCoreIDPage, CheckPermissionPage) and AboutPage.</summary>
    [Collection("MsSQL")]
    public class SettingsTests : IClassFixture<AppStart>, IDisposable
    {
        readonly AppStart start;
        readonly SynchronizationContext before = SynchronizationContext.Current;
        /// <summary>
        /// Titles of alerts sent since this instance was built, in arrival order.
        /// </summary>
        readonly List<string> alerts = new List<string>();

        public SettingsTests(AppStart start)
        {
            this.start = start;
            SynchronizationContext.SetSynchronizationContext(HeadlessPlatform.MainThread);
            HeadlessPlatform.MainThread.Errors.Clear();
            // Xamarin.Forms sends DisplayAlert requests as this message, so subscribing captures
            // each alert's title.
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, "Xamarin.SendAlert", (page, a) => alerts.Add(a.Title));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, "Xamarin.SendAlert");
            Environment.SetEnvironmentVariable("STANDIN_SCAN", null);
            Nav.PopToRootAsync();
            // Waits until the root page is current again, since the pop is not awaited.
            AppStart.Wait(() => Nav.CurrentPage == Nav.RootPage);
            SynchronizationContext.SetSynchronizationContext(before);
        }

        NavigationPage Nav => start.Nav;
        /// <summary>
        /// The settings file the app saves; tests look for its key=value lines.
        /// </summary>
        string Ini => Path.Combine(start.公共.FolderPath, "config.ini");
        /// <summary>
        /// Flattens every TableView on the page into its cells, section after section.
        /// </summary>
        static IEnumerable<Cell> Cells(Page page) => All(page).OfType<TableView>().SelectMany(t => t.Root).SelectMany(s => s);
        /// <summary>
        /// A button may be a plain view or the view of a ViewCell, so both are searched; First
        /// throws if no button has the text.
        /// </summary>
        static Button Button(Page page, string text) =>
            All(page).Concat(Cells(page).OfType<ViewCell>().Select(c => c.View)).OfType<Button>().First(b => b.Text == text);
        static void Tap(Page page, string text) =>
            ((ITableViewController)All(page).OfType<TableView>().First()).Model.RowSelected(Cells(page).OfType<TextCell>().First(c => c.Text == text));

        /// <summary>What the device prints while act runs, until done holds.</summary>
        static string Printed(Action act, Func<string, bool> done)
        {
            var console = Console.Out;
            var output = new StringWriter();
            // The finally restores the console even if the action or the wait throws.
            Console.SetOut(output);
            try
            {
                act();
                AppStart.Wait(() => done(output.ToString()));
            }
            finally { Console.SetOut(console); }
            // Read after the wait, so the text holds everything written until done held or the
            // wait gave up.
            return output.ToString();
        }

        [Fact]
        public void Config_page_shows_a_scanned_COREID_and_tests_the_connection()
        {
            var page = start.Menu<ConfigPage>("设置");
            var cell = Cells(page).OfType<TextCell>().First(c => c.Text.StartsWith("COREID"));
            Assert.StartsWith("本机IP:", cell.Detail);
            Assert.DoesNotContain("127.0.0.1", cell.Detail); // the device's address, not the host name's loopback
            // The scan action is expected to yield this value, as the next wait checks against the
            // cell text.
            Environment.SetEnvironmentVariable("STANDIN_SCAN", "apptest");
            page.ToolbarItems.First(t => t.Text == "扫码").Command.Execute(null);
            Assert.True(AppStart.Wait(() => cell.Text == "COREID apptest"), cell.Text);
            page.ToolbarItems.First(t => t.Text == "测试连接").Command.Execute(null);
            // The failure message lists every alert title collected, showing what came instead of
            // 连接成功.
            Assert.True(AppStart.Wait(() => alerts.Contains("连接成功.")), string.Join(", ", alerts));
        }

        [Fact]
        public void Config_page_syncs_the_photo_cache_both_ways()
        {
            var page = start.Menu<ConfigPage>("设置");
            // The photo folders are named by the DSID in lower case.
            var dsid = start.公共.appSetting.DSID.ToLower();
            var local = Path.Combine(start.公共.FolderPath, dsid, "Client");
            var cloud = Path.Combine(start.Dir, "dropbox", "APP", dsid, "Client");
            // A run with no file to sync ends, and the next one is not refused.
            foreach (var f in Directory.GetFiles(Path.Combine(start.公共.FolderPath, dsid), "*", SearchOption.AllDirectories))
                File.Delete(f);
            if (Directory.Exists(Path.Combine(start.Dir, "dropbox")))
                Directory.Delete(Path.Combine(start.Dir, "dropbox"), true);
            Tap(page, "同步图片缓存");
            // After a sync with nothing to copy, IsBusy must be false again, or the next tap would
            // be refused.
            Assert.False(start.公共.IsBusy);
            Directory.CreateDirectory(cloud);
            File.WriteAllText(Path.Combine(local, "up.jpg"), "up");
            File.WriteAllText(Path.Combine(cloud, "down.jpg"), "down");
            Tap(page, "同步图片缓存");
            // One file is expected to be copied in each direction.
            Assert.True(AppStart.Wait(() => File.Exists(Path.Combine(cloud, "up.jpg")) && File.Exists(Path.Combine(local, "down.jpg"))));
            Assert.False(start.公共.IsBusy);
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Core_id_page_tests_a_database_and_makes_it_the_default()
        {
            // Adds a category in the database other, so switching to it can be seen in 类别list.
            using (var con = new SqlConnection($"Data Source=127.0.0.1,{start.Port};Initial Catalog=other;User ID=sa;Password=x"))
            using (var cmd = new SqlCommand("INSERT INTO Categories (CategoryName) VALUES (@p0)", con))
            {
                cmd.Parameters.AddWithValue("@p0", "其他");
                con.Open();
                cmd.ExecuteNonQuery();
            }
            Tap(start.Menu<ConfigPage>("设置"), "连接设置");
            var adv = Top<ConfigAdvPage>(Nav);
            var spares = All(adv).OfType<ListView>().First();
            // The first spare's cell, checked later to show that other became the default.
            var spare = (TextCell)spares.TemplatedItems[0];
            spares.NotifyRowTapped(0, null);
            var page = Top<ConfigAdvCoreIDPage>(Nav);
            Cells(page).OfType<EntryCell>().First(c => c.Label.StartsWith("COREID1")).Text = "other";
            Button(page, "连接").SendClicked();
            // 设为默认 is clicked only once the connection attempt has enabled it.
            Assert.True(AppStart.Wait(() => Button(page, "设为默认").IsEnabled));
            Button(page, "设为默认").SendClicked();

            Top<ConfigAdvPage>(Nav);
            Assert.True(AppStart.Wait(() => start.公共.类别list?.First() == "其他"));
            // Both the COREID and the DSID entries must now read other.
            Assert.Equal(new[] { "other", "other" }, Cells(adv).OfType<EntryCell>().Where(c => c.Label.StartsWith("COREID") || c.Label.StartsWith("DSID")).Select(c => c.Text));
            Assert.Equal("other", spare.Detail);
            Assert.Contains("COREID=other", File.ReadAllLines(Ini));
            Assert.Contains("DSID=other", File.ReadAllLines(Ini));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Switched_settings_are_kept_when_the_app_sleeps()
        {
            var page = start.Menu<ConfigPage>("设置");
            Cells(page).OfType<SwitchCell>().First(c => c.Text == "自动登录").On = true;
            // Sleep is what writes the switched value, so Autologin must be in the file right
            // after it.
            start.App.SendSleep();
            Assert.Contains("Autologin=true", File.ReadAllLines(Ini));
        }

        [Fact]
        public void Check_permission_page_speaks_to_the_end()
        {
            Tap(start.Menu<ConfigPage>("设置"), "检查权限");
            var page = Top<CheckPermissionPage>(Nav);
            var vm = (CheckPermissionViewModel)page.BindingContext;
            // Each phrase is said once, also after a while.
            var said = Printed(() => { Button(page, "文本到语音转换").SendClicked(); Thread.Sleep(2000); }, s => !vm.IsBusy2 && s.Contains("say: Hello World 3"));
            // A phrase said once splits the output into two pieces, so 2 for each means no phrase
            // was repeated.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { 1, 2, 3 }.Select(i => said.Split("say: Hello World " + i).Length));
            Assert.False(vm.IsBusy2);
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void About_page_opens_its_address()
        {
            var page = start.Menu<AboutPage>("关于");
            // The capture ends as soon as an open line is printed.
            var printed = Printed(() => Button(page, "了解更多").SendClicked(), s => s.Contains("open "));
            Assert.Contains("open https://www.vendor.example/ in the browser", printed);
        }
    }
}
