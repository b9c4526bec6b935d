/*
 * Starts the app twice through HeadlessPlatform with auto-login saved in the settings, first with
 * password "0" and then with "9". It checks that the first start ends logged in with a 注销 menu
 * item, and that the second shows an alert starting 登录不成功 instead. Both starts must finish the
 * home page's refresh, turn its card reader on, and leave no main-thread errors. Alerts are caught
 * through MessagingCenter, and the finally block removes that subscription.
 */
using System.Collections.Generic;
using System.Linq;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.ViewModels;
using Host;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Tests
{
    /// <summary>A start with 自动登录 saved, as the host starts the app.</summary>
    [Collection("MsSQL")]
    public class AutoLoginTests : IClassFixture<AppStart>
    {
        readonly AppStart start;
        public AutoLoginTests(AppStart start) => this.start = start;

        [Fact]
        public void Start_with_autologin_saved_logs_the_saved_user_in_or_shows_the_refusal()
        {
            start.LogIn(); // the staff row t9
            var alerts = new List<string>();
            // Both runs add to one list. On the "9" run, the refusal check could also count
            // messages from the "0" run, so the "0" run's own check, that no such alert appeared,
            // is what keeps the second result meaningful.
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, "Xamarin.SendAlert", (p, a) => { lock (alerts) alerts.Add(a.Message); });
            try
            {
                // The order matters: "0" runs first, so when the refusal is checked on the "9"
                // run, the list is already known to hold no earlier refusal.
                foreach (var password in new[] { "0", "9" })
                {
                    start.Settings("Autologin=true", "DSPassword=" + password);
                    // Errors left from the previous start are cleared here, so the final Empty
                    // check covers only this start.
                    HeadlessPlatform.MainThread.Errors.Clear();
                    var app = HeadlessPlatform.Start(() => new csApp.App());
                    var 公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
                    var main = (MainPage)app.MainPage;
                    var home = (HomeViewModel)((NavigationPage)main.Detail).RootPage.BindingContext;
                    // Wait is asserted, so a refresh that never ends fails the test here and not
                    // in a later check.
                    Assert.True(AppStart.Wait(() => !home.IsRefreshing)); // the login step ran to its end
                    var menu = main.Master.FindByName<ListView>("ListViewMenu").ItemsSource.Cast<HomeMenuItem>();
                    Assert.Equal(password == "0", 公共.用户权限.已登录 && menu.Any(i => i.Title == "注销"));
                    Assert.Equal(password == "9", alerts.Any(m => m.StartsWith("登录不成功")));
                    Assert.True(home.NFCIsEnabled); // the start page appeared, and its card reader is on
                    Assert.Empty(HeadlessPlatform.MainThread.Errors);
                }
            }
            finally { MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, "Xamarin.SendAlert"); }
        }
    }
}
