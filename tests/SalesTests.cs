/*
 * Drives the sales screens headlessly against the MsSQL test database. Each test seeds rows with
 * start.Exec, works the pages through their named controls and view-model commands, then checks
 * both the bound items and the rows the app wrote. The constructor installs
 * HeadlessPlatform.MainThread as the synchronization context and clears its error list, so each
 * test can finish by asserting that no errors were posted; Dispose restores the previous context.
 * List, Shown and NewOrder build on each other: List opens the orders menu at its root, Shown
 * filters that list, and NewOrder starts an order from it and can search products.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.ViewModels;
using Host;
using Xamarin.Forms;
using Xunit;
using static Tests.AppStart;
using static Tests.ClientTests;

namespace Tests
{
    /// <summary>Sales: the orders list, order entry, the order line and checkout.</summary>
    [Collection("MsSQL")]
    public class SalesTests : IClassFixture<AppStart>, IDisposable
    {
        readonly AppStart start;
        /// <summary>
        /// Captured when the instance is built, so Dispose can put back whatever context the runner
        /// had.
        /// </summary>
        readonly SynchronizationContext before = SynchronizationContext.Current;

        public SalesTests(AppStart start)
        {
            this.start = start;
            SynchronizationContext.SetSynchronizationContext(HeadlessPlatform.MainThread);
            // Tests end by asserting that Errors is empty, so it is cleared here to keep an
            // earlier test's errors out of this one.
            HeadlessPlatform.MainThread.Errors.Clear();
            // The fixture is shared by the class, so the app logs in only when nobody is logged in
            // yet.
            if (!start.公共.用户权限.已登录)
                start.LogIn();
        }

        public void Dispose() => SynchronizationContext.SetSynchronizationContext(before);

        /// <summary>The 销售 menu's orders list, back on top.</summary>
        OrdersListPage List(out NavigationPage orders)
        {
            orders = Open(start, MenuItemType.Orders);
            // Pops pages an earlier step left open, so the page returned is the list itself.
            orders.PopToRootAsync();
            return Top<OrdersListPage>(orders);
        }

        /// <summary>The list's orders after its filter button, with this status and text.</summary>
        static List<Order> Shown(OrdersListPage list, string status = null, string text = null)
        {
            list.FindByName<Picker>("pickerStatus").SelectedItem = status;
            list.FindByName<SearchBar>("searchBar").Text = text;
            var view = list.FindByName<ListView>("listViewOrdersList");
            // The picker and search text only apply when the button is pressed; the wait ensures
            // ItemsSource holds the filtered result before it is copied.
            list.FindByName<Button>("btnFiter").SendClicked();
            Assert.True(AppStart.Wait(() => !view.IsRefreshing));
            return ((IEnumerable<Order>)view.ItemsSource).ToList();
        }

        /// <summary>新单 from the orders list; with a search, its two products are listed.</summary>
        OrderViewModel NewOrder(out NavigationPage orders, string search = null)
        {
            ((IMenuItemController)List(out orders).ToolbarItems.Single(t => t.Text == " 新单 ")).Activate();
            var vm = (OrderViewModel)Top<OrderPage>(orders).BindingContext;
            // Lets the new order's own load finish before any search is typed.
            AppStart.Wait(() => !vm.IsRefreshing);
            if (search != null)
            {
                vm.SearchText = search;
                vm.搜索Command.Execute(null);
                // Callers seed exactly two products whose barcodes start with the search text, so
                // the wait holds at a count of two.
                Assert.True(AppStart.Wait(() => !vm.IsRefreshing && vm.Items.Count == 2));
            }
            return vm;
        }

        /// <summary>
        /// Gives the first row's values in SELECT order, so assertions can compare whole rows, for
        /// example Status, SubTotal, Receivd and Cash.
        /// </summary>
        object[] Row(string sql, int id) => start.Query(sql, id).Rows[0].ItemArray;

        [Fact]
        public void Orders_list_filters_by_status_and_text_and_opens_a_new_order()
        {
            start.Exec("INSERT INTO Customers (CompanyName) VALUES (@p0)", "丁记");
            // The first order belongs to the customer just inserted and is open; the second uses
            // CustomerID 0 and is already 已结账, so the two orders differ in both status and
            // customer.
            start.Exec("INSERT INTO Orders (OrderDate, CustomerID, Status) VALUES (GETDATE(), (SELECT max(CustomerID) FROM Customers), N'服务中')");
            start.Exec("INSERT INTO Orders (OrderDate, CustomerID, Status) VALUES (GETDATE(), 0, N'已结账')");
            // Descending ids make ids[0] the 已结账 order and ids[1] the open order for 丁记.
            var ids = start.Query("SELECT OrderID FROM Orders ORDER BY OrderID DESC").Rows.Cast<DataRow>().Select(r => (int)r[0]).ToList();
            var list = List(out var orders);
            var settled = Shown(list, "已结账");
            Assert.All(settled, o => Assert.Equal("已结账", o.状态));
            // The 已结账 filter must include the settled order and leave out the open one.
            Assert.Equal(new[] { true, false }, new[] { ids[0], ids[1] }.Select(id => settled.Any(o => o.OrderID == id)));
            // With 全部 the status no longer narrows the list, so the text 丁记 alone picks out
            // ids[1].
            Assert.Equal(new[] { ids[1] }, Shown(list, "全部", "丁记").Select(o => o.OrderID));

            var vm = NewOrder(out orders);
            Assert.Equal("服务中", vm.ContextOrder.状态);
            // A new order is written at once with status 服务中, so New_OrderID already names a row
            // in Orders.
            Assert.Equal("服务中", Row("SELECT Status FROM Orders WHERE OrderID = @p0", vm.New_OrderID)[0]);
        }

        [Fact]
        public void Order_entry_totals_plus_and_minus_keeps_the_order_open_and_takes_a_client()
        {
            // With QuantityPerUnit 1, each press changes the total by exactly one unit price.
            start.Exec("INSERT INTO Products (BarCode, ProductName, UnitPrice, QuantityPerUnit) VALUES ('E1', N'苹果', 1.5, 1), ('E2', N'香蕉', 2.25, 1)");
            var vm = NewOrder(out var orders, "E");
            void Press(System.Windows.Input.ICommand button, string code, double total)
            {
                // The command's parameter is the item's index in vm.Items, looked up by barcode.
                button.Execute(vm.Items.FindIndex(i => i.条码 == code));
                // Waits until the foot row's 合计 reaches the expected running total; the failure
                // message names that total.
                Assert.True(AppStart.Wait(() => vm.ItemsFoot?.FirstOrDefault()?.合计 == total), "total " + total);
            }
            // Trace: E1 plus gives 1.5, a second plus gives 3, minus returns to 1.5, and E2 plus
            // adds 2.25 for 3.75.
            Press(vm.下单加按钮, "E1", 1.5);
            Press(vm.下单加按钮, "E1", 3);
            Press(vm.下单减按钮, "E1", 1.5);
            Press(vm.下单加按钮, "E2", 3.75);
            var lines = start.Query("SELECT BarCode, Quantity FROM [Order Details] WHERE OrderID = @p0 ORDER BY BarCode", vm.New_OrderID);
            // Both lines end at quantity 1, matching the trace; ordering by BarCode keeps the
            // comparison stable.
            Assert.Equal(new[] { "E1 1", "E2 1" }, lines.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
            // The order stays 服务中 with SubTotal 3.75, and nothing is received or paid in cash yet.
            Assert.Equal(new object[] { "服务中", 3.75, 0.0, 0.0 }, Row("SELECT Status, SubTotal, Receivd, Cash FROM Orders WHERE OrderID = @p0", vm.New_OrderID));

            start.Exec("INSERT INTO Customers (CompanyName) VALUES (@p0)", "戊方");
            // The client is chosen through the clients page and then the entry page's 选择 command,
            // which returns to the order page.
            vm.客户按钮.Execute(null);
            Tap(Top<ClientsPage>(orders), "戊方");
            ((ClientEntryViewModel)Top<ClientEntryPage>(orders).BindingContext).选择Command.Execute(null);
            Top<OrderPage>(orders);
            Assert.True(AppStart.Wait(() => vm.ContextOrder.客户名称 == "戊方"));
            Assert.Equal("服务中", vm.ContextOrder.状态);
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Order_line_saves_a_listed_price_and_a_custom_price_chosen_before_the_quantity()
        {
            start.Exec("INSERT INTO Products (BarCode, ProductName, UnitPrice, UnitPrice2, QuantityPerUnit) VALUES ('L1', N'毛巾', 3, 2.5, 1), ('L2', N'牙刷', 4, 0, 1)");
            var vm = NewOrder(out var orders, "L");
            void Save(string code, string price, string quantity, string discount = null)
            {
                // Tapping an item's row opens its line entry page on top of the order.
                orders.CurrentPage.FindByName<ListView>("listViewOrdersList").NotifyRowTapped(vm.Items.FindIndex(i => i.条码 == code), null);
                var page = Top<OrdersProductEntryPage>(orders);
                var line = (OrdersProductViewModel)page.BindingContext;
                // The price is set before the quantity is typed, which is the order this test
                // covers.
                line.SelectedPrice = price;
                Find<Entry>(page, e => e.StyleId == "qty").Text = quantity;
                if (discount != null)
                    Field(page, "折扣").Text = discount;
                line.保存Command.Execute(null);
                Top<OrderPage>(orders);
            }
            // The listed second price is given in N2 form, so 2.5 is passed formatted the same
            // way.
            Save("L1", 2.5.ToString("N2"), "3", "10");
            // Answers are consumed in order by prompts; this one feeds the custom-price prompt of
            // the next save with 2.6.
            HeadlessPlatform.Answers.Enqueue("2.6");
            Save("L2", "自定价格", "2");
            Save("L2", "自定价格", "3"); // the price prompt cancelled: the line keeps its price
            var lines = start.Query("SELECT BarCode, UnitPrice, Quantity, Discount FROM [Order Details] WHERE OrderID = @p0 ORDER BY BarCode", vm.New_OrderID);
            // L1 keeps price 2.5, quantity 3 and discount 10; L2 has 2.6 from the first save and
            // quantity 3 from the second, with discount 0.
            Assert.Equal(new[] { "L1 2.5 3 10", "L2 2.6 3 0" }, lines.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));

            // Another price at which the order already holds 1000: that quantity can be taken.
            start.Exec("INSERT INTO [Order Details] (OrderID, ProductID, BarCode, ProductName, UnitPrice, Quantity) SELECT @p0, ProductID, BarCode, ProductName, 3, 1000 FROM Products WHERE BarCode = 'L1'", vm.New_OrderID);
            orders.CurrentPage.FindByName<ListView>("listViewOrdersList").NotifyRowTapped(vm.Items.FindIndex(i => i.条码 == "L1"), null);
            var l1 = (OrdersProductViewModel)Top<OrdersProductEntryPage>(orders).BindingContext;
            // Choosing price 3 meets the existing line at that price, so the reply is queued
            // before the price changes.
            HeadlessPlatform.Answers.Enqueue("切换到存在的数量");
            l1.SelectedPrice = 3.ToString("N2");
            // An error also ends the wait early, so the next assertion reports the failure instead
            // of waiting out the timeout.
            Assert.True(AppStart.Wait(() => l1.OneItem.数量 == 1000 || HeadlessPlatform.MainThread.Errors.Count > 0));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Checkout_settles_by_card_or_as_debt_and_prints_the_ticket_directly()
        {
            var file = Path.Combine(start.Dir, "receipts.bin");
            using var printer = new ReceiptPrinterStandIn.ReceiptPrinter(file, 0);
            // Points user t9's printer setting at the local port the printer listens on.
            start.Exec("UPDATE Config SET PrinterIP = @p0 WHERE UserID = 't9'", "127.0.0.1:" + printer.Port);
            new UserEntryViewModel(null, null).登录Command.Execute(null); // logs out, to log in with the printer
            // Logging in again loads the new PrinterIP.
            start.LogIn();
            int Seed(double total, params double[] prices)
            {
                // SubTotal is seeded directly rather than summed from the lines, so the checkout
                // shows this total.
                start.Exec("INSERT INTO Orders (OrderDate, CustomerID, Status, SubTotal) VALUES (GETDATE(), 0, N'服务中', @p0)", total);
                // max(OrderID) is the order just inserted, because tests in one xUnit collection
                // do not run in parallel.
                int id = (int)start.Query("SELECT max(OrderID) FROM Orders").Rows[0][0];
                foreach (var price in prices)
                    start.Exec("INSERT INTO [Order Details] (OrderID, ProductName, UnitPrice, Quantity) VALUES (@p0, N'纸巾', @p1, 1)", id, price);
                return id;
            }
            OrderFinViewModel Checkout(int id, out NavigationPage orders)
            {
                var list = List(out orders);
                // With no status or text the refreshed list includes the seeded order, so its row
                // can be tapped.
                Shown(list);
                var view = list.FindByName<ListView>("listViewOrdersList");
                view.NotifyRowTapped(((IEnumerable<Order>)view.ItemsSource).ToList().FindIndex(o => o.OrderID == id), null);
                ((OrderViewModel)Top<OrderPage>(orders).BindingContext).确认单据按钮.Execute(null);
                return (OrderFinViewModel)Top<OrderFinPage>(orders).BindingContext;
            }
            const string paid = "SELECT Status, Receivd, VISA, Cash FROM Orders WHERE OrderID = @p0";
            // The card order's two lines of 1.115 add up to its SubTotal of 2.23; the debt order
            // has one line of 5.
            int card = Seed(2.23, 1.115, 1.115), debt = Seed(5, 5);

            var fin = Checkout(card, out var orders);
            fin.执行Command.Execute("btnPrint");
            Assert.True(AppStart.Wait(() => printer.Received == 1));
            // The ticket is decoded as GB18030 so the product name and the total label can be
            // matched as text.
            var ticket = Encoding.GetEncoding("GB18030").GetString(File.ReadAllBytes(file));
            // Splitting yields one more piece than there are matches, so a result of 2 means both
            // lines were printed.
            Assert.Equal(2, ticket.Split("纸巾").Length - 1);
            Assert.Contains("合计: 2.23", ticket);
            HeadlessPlatform.Answers.Enqueue("刷卡");
            fin.执行Command.Execute("FinishOrder");
            Top<OrdersListPage>(orders);
            // Paid by card, Receivd and VISA both hold 2.23 and Cash stays 0.
            Assert.Equal(new object[] { "已结账", 2.23, 2.23, 0.0 }, Row(paid, card));

            fin = Checkout(debt, out orders);
            int printed = printer.Received;
            fin.执行Command.Execute("FinishOrder"); // the payment sheet cancelled: nothing printed or settled
            // The wait is expected to time out after 500 ms, meaning no new ticket arrived.
            Assert.False(AppStart.Wait(() => printer.Received > printed, 500));
            Assert.Equal("服务中", Row(paid, debt)[0]);
            // After the cancel, the same checkout page is still on top.
            Assert.Same(fin, Top<OrderFinPage>(orders).BindingContext);
            HeadlessPlatform.Answers.Enqueue("欠款");
            fin.执行Command.Execute("FinishOrder");
            Top<OrdersListPage>(orders);
            // Settled as 欠款, nothing is recorded as received, by card or in cash.
            Assert.Equal(new object[] { "已结账", 0.0, 0.0, 0.0 }, Row(paid, debt));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }
    }
}
