/*
 * Drives the app's login, logout, staff card and home page flows through the Xamarin.Forms page
 * tree, with the shared AppStart fixture holding the navigation stack and the database. The
 * constructor logs a user in, and Dispose returns to the home page, so each test starts from the
 * same logged-in home page and the next test finds it too. Helpers open the profile page from the
 * home page's user button, fill its first two entries and return to the home page. Staff cards
 * come from the STANDIN_NFC environment variable, and dialog answers are queued in
 * HeadlessPlatform.Answers before the step that shows the dialog.
 */
using System;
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
    /// <summary>Log in and out, the NFC staff card, and the home page's buttons.</summary>
    [Collection("MsSQL")]
    public class LoginTests : IClassFixture<AppStart>, IDisposable
    {
        /// <summary>
        /// The logged-out menu titles, in order and joined with single spaces, as built by the Menu
        /// property.
        /// </summary>
        const string LoggedOutMenu = "主页 查询 登录 设置 关于";
        readonly AppStart start;
        readonly SynchronizationContext before = SynchronizationContext.Current;

        public LoginTests(AppStart start)
        {
            this.start = start;
            // Async continuations in the app then run on the headless main thread, whose Errors
            // list the tests check for exceptions; it is cleared so each test sees only its own.
            SynchronizationContext.SetSynchronizationContext(HeadlessPlatform.MainThread);
            HeadlessPlatform.MainThread.Errors.Clear();
            start.公共.用户权限.已登录 = false;
            // The tests below expect t9 with password 0 to be logged in after this, because
            // Card_write stores exactly that user.
            start.LogIn();
            // The WHERE NOT EXISTS keeps s2 to one row, since xUnit runs this constructor once for
            // every test against the same database.
            start.Exec("INSERT INTO Config (UserID, Password, EmployeName, Sale_Product_Customer) SELECT 's2', '2', 'S2', 1 WHERE NOT EXISTS (SELECT 1 FROM Config WHERE UserID = 's2')");
        }

        public void Dispose()
        {
            // Clearing the card first keeps the home page that appears next from reading a card
            // left over from this test.
            Environment.SetEnvironmentVariable("STANDIN_NFC", null);
            Nav.PopToRootAsync();
            AppStart.Wait(() => Nav.CurrentPage is HomePage);
            SynchronizationContext.SetSynchronizationContext(before);
        }

        NavigationPage Nav => start.Nav;
        HomeViewModel Home => (HomeViewModel)Nav.RootPage.BindingContext;
        /// <summary>
        /// Throws if the menu list is missing; the titles are joined with single spaces to match
        /// the fixed menu strings.
        /// </summary>
        string Menu => string.Join(" ", ((MainPage)start.App.MainPage).Master.FindByName<ListView>("ListViewMenu").ItemsSource.Cast<HomeMenuItem>().Select(i => i.Title));
        /// <summary>
        /// First throws when no button has the text, so a missing button fails the test at once.
        /// </summary>
        static Button Button(Page page, string text) => All(page).OfType<Button>().First(b => b.Text == text);

        /// <summary>The home page's user button opens the profile page.</summary>
        UserProfilePage Profile()
        {
            Button(Nav.RootPage, Home.BtnUserText).SendClicked();
            return Top<UserProfilePage>(Nav);
        }

        void LogInAs(UserProfilePage page, string user, string password)
        {
            // The user entry is taken to come first and the password second among the page's Entry
            // controls.
            var entries = All(page).OfType<Entry>().ToArray();
            entries[0].Text = user;
            entries[1].Text = password;
            Button(page, "登录账号").SendClicked();
            // The login runs in the background, so the menu and toolbar are checked only after
            // IsRefreshing goes false.
            AppStart.Wait(() => !((UserEntryViewModel)page.BindingContext).IsRefreshing);
        }

        /// <summary>Back on the home page, once it has appeared.</summary>
        void Back()
        {
            bool appeared = false;
            EventHandler seen = (s, e) => appeared = true;
            // The handler is attached before the pop so an Appearing raised at once is not missed,
            // and removed afterwards so handlers do not pile up on the shared root page.
            Nav.RootPage.Appearing += seen;
            Nav.PopAsync();
            Assert.True(AppStart.Wait(() => appeared));
            Nav.RootPage.Appearing -= seen;
        }

        [Fact]
        public void Login_refuses_a_wrong_password_and_the_rights_set_menu_and_home_buttons()
        {
            var page = Profile();
            // On a logged-in profile page the first toolbar item logs out; the Logout test checks
            // this.
            page.ToolbarItems[0].Command.Execute(null);
            // The answer is queued before the wrong login so the error alert has an answer to
            // take.
            HeadlessPlatform.Answers.Enqueue("OK");
            LogInAs(page, "t9", "9");
            Assert.True(HeadlessPlatform.Answers.IsEmpty); // the ERROR alert took the answer
            Assert.False(start.公共.用户权限.已登录);
            Assert.Equal(LoggedOutMenu, Menu);
            Assert.Equal("登录", page.ToolbarItems[0].Text);

            LogInAs(page, "t9", "0");
            Assert.True(start.公共.用户权限.已登录);
            Assert.Equal("主页 查询 商品 销售 客户 报表 供应商 注销 设置 关于", Menu);
            Assert.Equal("T9", page.ToolbarItems[0].Text);
            Back();
            Assert.True(Home.SaleIsVisible && Home.ReportIsVisible && Home.ReportSelectPageIsVisible);

            // The profile page is opened again because Back popped the last one; its toolbar item
            // logs t9 out before s2 logs in.
            page = Profile();
            page.ToolbarItems[0].Command.Execute(null);
            LogInAs(page, "s2", "2");
            Assert.Equal("主页 查询 商品 销售 客户 注销 设置 关于", Menu);
            Back();
            Assert.True(Home.SaleIsVisible && Home.ClientsIsVisible && Home.StockIsVisible);
            Assert.False(Home.ReportIsVisible || Home.Report2IsVisible || Home.ReportSelectPageIsVisible);
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Logout_gives_back_the_logged_out_menu()
        {
            var page = Profile();
            Assert.Equal("注销", page.ToolbarItems[0].Text);
            page.ToolbarItems[0].Command.Execute(null);
            Assert.False(start.公共.用户权限.已登录);
            Assert.Equal(LoggedOutMenu, Menu);
            Assert.Equal("登录", page.ToolbarItems[0].Text);
            Back();
            Assert.True(Home.LoginIsVisible);
            Assert.False(Home.SaleIsVisible);
        }

        [Fact]
        public void Staff_card_logs_in_its_user_even_over_a_logged_in_one()
        {
            var page = Profile();
            page.ToolbarItems[0].Command.Execute(null);
            // The middle field of each card is the user, and the last is the password.
            foreach (var card in new[] { "员工卡:t9:0", "员工卡:s2:2" })
            {
                Environment.SetEnvironmentVariable("STANDIN_NFC", card);
                HeadlessPlatform.Answers.Enqueue("确定");
                Nav.PopAsync(); // back on the home page, which reads the card
                var old = page;
                // The wait requires a new profile page, so the one left by the last pass does not
                // count.
                Assert.True(AppStart.Wait(() => Nav.CurrentPage is UserProfilePage p && p != old));
                page = (UserProfilePage)Nav.CurrentPage;
                // For example, "员工卡:t9:0" splits to "t9", and the wait expects EmployeName "T9".
                Assert.True(AppStart.Wait(() => start.公共.用户权限.EmployeName == card.Split(':')[1].ToUpper()));
            }
            // The current menu is the failure message, so a wrong menu shows what was built.
            Assert.True(AppStart.Wait(() => Menu == "主页 查询 商品 销售 客户 注销 设置 关于"), Menu);

            // A product card with no code after its kind is shown, not thrown.
            string shown = null;
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, "Xamarin.SendAlert", (p, a) => shown = a.Message);
            Environment.SetEnvironmentVariable("STANDIN_NFC", "商品卡");
            Nav.PopAsync();
            // Either condition ends the wait, so a thrown card read fails at the Errors check
            // instead of waiting out the time limit.
            Assert.True(AppStart.Wait(() => shown == "扫码" || HeadlessPlatform.MainThread.Errors.Count > 0));
            MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, "Xamarin.SendAlert");
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Card_write_stores_the_user_and_password()
        {
            var page = Profile();
            Environment.SetEnvironmentVariable("STANDIN_NFC", "blank");
            // A blank card shows the 存卡 button once the page has read it.
            Assert.True(AppStart.Wait(() => Button(page, "存卡").IsVisible));
            Button(page, "存卡").SendClicked();
            Assert.Equal("员工卡:t9:0", Environment.GetEnvironmentVariable("STANDIN_NFC"));
        }

        [Fact]
        public void Home_buttons_open_their_pages_and_sync_photos_both_ways()
        {
            var home = (HomePage)Nav.RootPage;
            var buttons = All(home).OfType<Button>().Where(b => b.Command == Home.NavigateCommand).ToList();
            // Only buttons bound to NavigateCommand are counted; each one's CommandParameter is
            // the page type expected on top after the click.
            Assert.Equal(7, buttons.Count);
            foreach (var button in buttons)
            {
                button.SendClicked();
                Assert.True(AppStart.Wait(() => Nav.CurrentPage.GetType() == (Type)button.CommandParameter), button.Text);
                Back();
            }

            var local = Path.Combine(start.公共.FolderPathDSID, "Product");
            // The cloud side is a dropbox folder under the fixture's directory, with the same
            // Product folder as the local side.
            var cloud = Path.Combine(start.Dir, "dropbox", "APP", "apptest", "Product");
            Directory.CreateDirectory(cloud);
            File.WriteAllText(Path.Combine(local, "up.jpg"), "up");
            File.WriteAllText(Path.Combine(cloud, "down.jpg"), "down");
            // The home page's first toolbar item runs the sync; one file on each side checks that
            // the sync goes both ways.
            home.ToolbarItems[0].Command.Execute(null);
            Assert.True(AppStart.Wait(() => File.Exists(Path.Combine(cloud, "up.jpg")) && File.Exists(Path.Combine(local, "down.jpg"))));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }
    }
}
