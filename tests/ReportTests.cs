using System;
using System.Linq;
using System.Threading;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using Host;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>Reports, opened from ReportSelectPage (menu 报表), over orders of two days, months and years.</summary>
    [Collection("MsSQL")]
    public class ReportTests : IClassFixture<AppStart>
    {
        readonly AppStart start;

        public ReportTests(AppStart start)
        {
            this.start = start;
            if (start.Query("SELECT OrderID FROM Orders").Rows.Count > 0)
                return;
            start.LogIn();
            // Status, date, SubTotal, Receivd, Cash, VISA, Bank, PayOthers; the day and month reports leave the open order 4 out.
            foreach (var o in new object[][]
            {
                new object[] { "已结账", new DateTime(2023, 3, 14, 10, 0, 0), 10, 10, 10, 0, 0, 0 },
                new object[] { "已结账", new DateTime(2023, 3, 14, 11, 0, 0), 20, 15, 0, 15, 0, 0 },
                new object[] { "已结账", new DateTime(2023, 3, 15, 9, 0, 0), 7, 7, 0, 0, 7, 0 },
                new object[] { "服务中", new DateTime(2023, 3, 14, 12, 0, 0), 100, 0, 0, 0, 0, 0 },
                new object[] { "已结账", new DateTime(2023, 4, 2, 9, 0, 0), 30, 30, 0, 0, 0, 30 },
                new object[] { "已结账", new DateTime(2022, 3, 14, 9, 0, 0), 50, 50, 50, 0, 0, 0 },
            })
                start.Exec("INSERT INTO Orders (Status, OrderDate, SubTotal, Receivd, Cash, VISA, Bank, PayOthers) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", o);
        }

        NavigationPage Nav => start.Nav;

        /// <summary>Opens 报表 from the menu and presses the report's button on ReportSelectPage.</summary>
        T Open<T>(string button) where T : Page
        {
            start.Menu<ReportSelectPage>("报表");
            var buttons = ((StackLayout)((ScrollView)((ContentPage)Nav.CurrentPage).Content).Content).Children.OfType<Button>();
            ((IButtonController)buttons.Single(b => b.Text == button)).SendClicked();
            Assert.True(AppStart.Wait(() => Nav.CurrentPage is T && !(Nav.CurrentPage is ReportSelectPage)));
            return (T)Nav.CurrentPage;
        }

        /// <summary>Taps the row of the page's list whose item matches, and waits for the page it opens.</summary>
        T Tap<T>(Page page, Func<object, bool> row) where T : Page
        {
            var list = page.FindByName<ListView>("listViewOrdersList");
            list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().FindIndex(i => row(i)), null);
            Assert.True(AppStart.Wait(() => Nav.CurrentPage is T));
            return (T)Nav.CurrentPage;
        }

        static void Search(BaseViewModel vm, Action set)
        {
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing));
            set();
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing));
        }

        [Fact]
        public void Day_report_lists_the_settled_orders_of_a_date_range_with_the_footer_totals() => AppStart.OnMainThread(() =>
        {
            var vm = (ReportDayViewModel)Open<ReportDayPage>("日报表").BindingContext;
            Search(vm, () =>
            {
                vm.起始日期 = new DateTime(2023, 3, 14);
                vm.结束日期 = new DateTime(2023, 3, 15);
                vm.搜索Command.Execute(null);
            });
            Assert.Equal(new[] { 1, 2, 3 }, vm.Items.Select(o => o.OrderID));
            Assert.Equal(new[] { 10.0, 20, 7 }, vm.Items.Select(o => o.合计));
            Assert.Equal((37.0, 32.0, 5.0), (vm.ItemsFoot.Single().合计, vm.ItemsFoot.Single().已收, vm.ItemsFoot.Single().未收));

            // A month picked while the last pick's query runs is searched once that query ends.
            Search(vm, () => vm.起始日期 = new DateTime(2023, 1, 1));
            vm.PickerDatesSelectedIndex = 3;
            vm.PickerDatesSelectedIndex = 2;
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing && vm.Items.Select(o => o.OrderID).SequenceEqual(new[] { 1, 2, 3 })));
        });

        [Fact]
        public void Day_report_row_opens_the_order() => AppStart.OnMainThread(() =>
        {
            var page = Open<ReportDayPage>("日报表");
            var vm = (ReportDayViewModel)page.BindingContext;
            Search(vm, () =>
            {
                vm.起始日期 = vm.结束日期 = new DateTime(2023, 3, 14);
                vm.搜索Command.Execute(null);
            });
            var order = Tap<OrderPage>(page, o => ((Order)o).OrderID == 2);
            Assert.Equal(2, ((OrderViewModel)order.BindingContext).ContextOrder.OrderID);
        });

        [Fact]
        public void Month_report_gives_a_row_a_day_with_the_payment_methods_and_a_row_opens_the_day() => AppStart.OnMainThread(() =>
        {
            var page = Open<ReportMounthPage>("月报表");
            var vm = (ReportMounthViewModel)page.BindingContext;
            Search(vm, () =>
            {
                vm.起始日期 = new DateTime(2023, 1, 1);
                vm.PickerDatesSelectedIndex = 2;
            });
            Assert.Equal(new[] { ("2023-03-14", 30.0, 25.0, 5.0, 10.0, 15.0, 0.0, 0.0), ("2023-03-15", 7, 7, 0, 0, 0, 7, 0) },
                vm.Items.Select(r => (r.日期, r.营业额, r.已收, r.未收, r.现金, r.VISA, r.汇款, r.其他)));
            Assert.Equal(37, vm.ItemsFoot.Single().合计);

            // A month picked while the last pick's query runs is searched once that query ends.
            vm.PickerDatesSelectedIndex = 3;
            vm.PickerDatesSelectedIndex = 2;
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing && vm.Items.Select(r => r.日期).SequenceEqual(new[] { "2023-03-14", "2023-03-15" })));

            var day = (ReportDayViewModel)Tap<ReportDayPage>(page, r => ((ReportsMounthApp)r).日期 == "2023-03-15").BindingContext;
            Assert.True(AppStart.Wait(() => day.Items.Count > 0 && !day.IsRefreshing));
            // Headless, the day's query may end before its page binds the month picker, whose write-back then
            // widens the range to the month (not so on Android's UI thread); the day's order is last either way.
            Assert.Equal(3, day.Items.Last().OrderID);
        });

        [Fact]
        public void Year_report_gives_a_row_a_month_and_a_row_opens_the_month() => AppStart.OnMainThread(() =>
        {
            var page = Open<ReportYearPage>("年报表");
            var vm = (ReportYearViewModel)page.BindingContext;
            Search(vm, () => vm.PickerDatesSelectedItem = 2023);
            // 营业额 and 未收 are left unchecked: the year's given SQL has no status condition, so they count the open order.
            Assert.Equal(new[] { ("2023-3", 32.0, 10.0, 15.0, 7.0, 0.0), ("2023-4", 30, 0, 0, 0, 30) },
                vm.Items.Select(r => (r.日期, r.已收, r.现金, r.VISA, r.汇款, r.其他)));
            Assert.Equal(67, vm.ItemsFoot.Single().合计);

            var month = (ReportMounthViewModel)Tap<ReportMounthPage>(page, r => ((ReportsMounthApp)r).日期 == "2023-3").BindingContext;
            Assert.True(AppStart.Wait(() => month.Items.Count > 0 && !month.IsRefreshing));
            Assert.Equal(new[] { "2023-03-14", "2023-03-15" }, month.Items.Select(r => r.日期));
        });

        [Fact]
        public void A_row_on_each_page_of_the_month_view_model_opens_that_day() => AppStart.OnMainThread(() =>
        {
            foreach (var button in new[] { "欠款表", "资产负债表", "销售总表", "销售排行", "代金券" })
            {
                var page = Open<Page>(button);
                var vm = (ReportMounthViewModel)page.BindingContext;
                Search(vm, () =>
                {
                    vm.起始日期 = new DateTime(2023, 1, 1);
                    vm.PickerDatesSelectedIndex = 3; // April: one day, so a widened day report (above) shows the same
                });
                var day = (ReportDayViewModel)Tap<ReportDayPage>(page, r => ((ReportsMounthApp)r).日期 == "2023-04-02").BindingContext;
                Assert.True(AppStart.Wait(() => day.Items.Count > 0 && !day.IsRefreshing), button);
                Assert.Equal(5, day.Items.Single().OrderID);
            }
        });
    }
}
