/*
 * Drives the client and supplier screens of the running app through their view models, pages,
 * toolbar items and list taps, and checks the results in Customers, Suppliers and Orders rows and
 * in photo files. Each test instance installs HeadlessPlatform.MainThread as the synchronization
 * context, clears its errors and logs in if the shared app is not logged in. Dispose puts the
 * earlier context back. Open, Find, Field and Tap open a menu's navigation page, locate elements
 * by type or placeholder, and pick one client row by searching for it. Every test ends by
 * asserting that the main thread recorded no errors.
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
    /// <summary>Clients (客户 menu and an order's client list) and suppliers (供应商 menu).</summary>
    [Collection("MsSQL")]
    public class ClientTests : IClassFixture<AppStart>, IDisposable
    {
        readonly AppStart start;
        /// <summary>
        /// This is read when the field initializer runs, before the constructor replaces the
        /// context, so Dispose can restore the one the test runner had.
        /// </summary>
        readonly SynchronizationContext before = SynchronizationContext.Current;

        public ClientTests(AppStart start)
        {
            this.start = start;
            SynchronizationContext.SetSynchronizationContext(HeadlessPlatform.MainThread);
            // Errors from earlier tests are cleared, so each test's final Empty check covers only
            // its own steps.
            HeadlessPlatform.MainThread.Errors.Clear();
            if (!start.公共.用户权限.已登录)
                start.LogIn();
        }

        public void Dispose() => SynchronizationContext.SetSynchronizationContext(before);

        internal static NavigationPage Open(AppStart start, MenuItemType id)
        {
            var main = (MainPage)start.App.MainPage;
            // Wait blocks until the menu navigation has finished, so Detail is the page of the
            // chosen menu when it is read below.
            main.NavigateFromMenu((int)id).Wait();
            return (NavigationPage)main.Detail;
        }

        /// <summary>
        /// FirstOrDefault yields null when nothing matches, so Field returns null for an unknown
        /// placeholder, and using its Text then throws instead of failing an assert.
        /// </summary>
        internal static T Find<T>(Element e, Func<T, bool> match) where T : Element =>
            AppStart.All(e).OfType<T>().FirstOrDefault(match);

        internal static Entry Field(Page page, string placeholder) => Find<Entry>(page, e => e.Placeholder == placeholder);

        /// <summary>Searches the list for a client's name and taps the row found.</summary>
        internal static void Tap(ClientsPage page, string name)
        {
            var vm = (ClientsViewModel)page.BindingContext;
            // Lets any load in progress finish before the search text is set. This wait's result
            // is not asserted.
            AppStart.Wait(() => !vm.IsRefreshing);
            vm.SearchText = name;
            vm.搜索Command.Execute(null);
            // The search must leave exactly one row whose name equals the given one. Names passed
            // to Tap therefore have to be the only match for their own search text in Customers.
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing && vm.Items?.Count == 1 && vm.Items[0].客户名称 == name));
            // The first ListView on the page is taken, and its row 0 is the single result checked
            // above.
            Find<ListView>(page, l => true).NotifyRowTapped(0, null);
        }

        [Fact]
        public void Clients_are_searched_added_edited_and_given_a_scanned_VIP_card()
        {
            start.Exec("INSERT INTO Customers (CompanyName, Phone) VALUES (@p0, '111')", "张记商行");
            var nav = Open(start, MenuItemType.Clients);
            var list = (ClientsPage)nav.RootPage;
            AppStart.Wait(() => !((ClientsViewModel)list.BindingContext).IsRefreshing);
            ((ClientsViewModel)list.BindingContext).新加按钮.Execute(null);
            var entry = Top<ClientEntryPage>(nav);
            Field(entry, "客户名称").Text = "王五";
            // A photo of a client not yet saved is stored under the ID its save gives.
            var folder = Path.Combine(start.公共.FolderPathDSID, "Client");
            var photo = Path.Combine(start.Dir, "client.jpg");
            // The app's photo step reads from the file named in STANDIN_PHOTO. The queued answer
            // is the choice given when 拍照Command asks for a source.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 });
            Environment.SetEnvironmentVariable("STANDIN_PHOTO", photo);
            HeadlessPlatform.Answers.Enqueue("拍照");
            ((ClientEntryViewModel)entry.BindingContext).拍照Command.Execute(null);
            Environment.SetEnvironmentVariable("STANDIN_PHOTO", null);
            Assert.True(AppStart.Wait(() => ((ClientEntryViewModel)entry.BindingContext).照片 != null));
            // Before the save there is no ID, and no file named after ID 0 may appear.
            Assert.False(File.Exists(Path.Combine(folder, "0.jpg")));
            ((ClientEntryViewModel)entry.BindingContext).保存Command.Execute(null);
            Top<ClientsPage>(nav);
            Assert.Equal(1, start.Query("SELECT * FROM Customers WHERE CompanyName = @p0", "王五").Rows.Count);
            var id = start.Query("SELECT CustomerID FROM Customers WHERE CompanyName = @p0", "王五").Rows[0][0];
            // The photo file appears after the save has produced the ID, so its existence is
            // polled before the bytes are compared with the source file.
            Assert.True(AppStart.Wait(() => File.Exists(Path.Combine(folder, id + ".jpg"))));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(folder, id + ".jpg")));

            Tap(list, "张记商行");
            entry = Top<ClientEntryPage>(nav);
            var vm = (ClientEntryViewModel)entry.BindingContext;
            Field(entry, "电话").Text = "222";
            // STANDIN_SCAN supplies the code the scan command reads. The finally block clears it
            // even when the wait fails, so no later test picks it up.
            Environment.SetEnvironmentVariable("STANDIN_SCAN", "VIP-9");
            try
            {
                vm.扫描条码按钮.Execute(null);
                Assert.True(AppStart.Wait(() => Field(entry, "VIP卡号").Text == "VIP-9"));
            }
            finally { Environment.SetEnvironmentVariable("STANDIN_SCAN", null); }
            vm.保存Command.Execute(null);
            Top<ClientsPage>(nav);
            var row = start.Query("SELECT Phone, VIPID FROM Customers WHERE CompanyName = @p0", "张记商行").Rows[0];
            // The Phone and VIPID columns, in that order, must hold the edited phone and the
            // scanned card number.
            Assert.Equal(new object[] { "222", "VIP-9" }, row.ItemArray);

            // A change then 选择: the app sees the change and saves it once the alert is accepted.
            Tap(list, "张记商行");
            entry = Top<ClientEntryPage>(nav);
            Field(entry, "电话").Text = "333";
            ((ClientEntryViewModel)entry.BindingContext).选择Command.Execute(null);
            Top<ClientsPage>(nav);
            // The literal is the receiver of Equals, so a Phone that is still the old value or
            // DBNull gives false instead of throwing while the poll waits.
            Assert.True(AppStart.Wait(() => "333".Equals(start.Query("SELECT Phone FROM Customers WHERE CompanyName = @p0", "张记商行").Rows[0][0])));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void A_client_chosen_for_an_order_leaves_the_client_menu_working()
        {
            start.Exec("INSERT INTO Customers (CompanyName) VALUES (@p0); INSERT INTO Customers (CompanyName) VALUES (@p1)", "甲方", "乙方");
            var clients = Open(start, MenuItemType.Clients);
            // The 客户 menu's page is opened before the order flow starts. The later Same assert
            // then proves that the order's client list did not replace it.
            var orders = Open(start, MenuItemType.Orders);
            ((IMenuItemController)orders.RootPage.ToolbarItems.Single(t => t.Text == " 新单 ")).Activate();
            var order = Top<OrderPage>(orders);
            var ovm = (OrderViewModel)order.BindingContext;
            ovm.客户按钮.Execute(null);
            // This client list is pushed onto the orders stack by 客户按钮. It is not the menu's list,
            // which keeps its own stack.
            Tap(Top<ClientsPage>(orders), "甲方");
            ((ClientEntryViewModel)Top<ClientEntryPage>(orders).BindingContext).选择Command.Execute(null);
            Assert.Same(order, Top<OrderPage>(orders));
            // A count of 2 means only the orders root and the order page remain, so both the list
            // and the entry page were popped after 选择.
            Assert.True(AppStart.Wait(() => ovm.ContextOrder.客户名称 == "甲方" && orders.Navigation.NavigationStack.Count == 2));
            // Returns the first column of the first row, and is used to compare CustomerID values
            // as the raw objects the query gives.
            object 客户(string sql, object v) => start.Query(sql, v).Rows[0][0];
            var 甲方 = 客户("SELECT CustomerID FROM Customers WHERE CompanyName = @p0", "甲方");
            Assert.Equal(甲方, 客户("SELECT CustomerID FROM Orders WHERE OrderID = @p0", ovm.New_OrderID));

            // The 客户 menu's list got no page from the order's list, still opens a tapped client,
            // and its 选择 leaves the open order's client as it is.
            Assert.Same(clients, Open(start, MenuItemType.Clients));
            Assert.Single(clients.Navigation.NavigationStack);
            Tap((ClientsPage)clients.RootPage, "乙方");
            ((ClientEntryViewModel)Top<ClientEntryPage>(clients).BindingContext).选择Command.Execute(null);
            Top<ClientsPage>(clients);
            // There is no state to wait for when checking that nothing changes. The pause gives a
            // wrongful update to the open order time to reach the database before it is read.
            Thread.Sleep(200);
            Assert.Equal(甲方, 客户("SELECT CustomerID FROM Orders WHERE OrderID = @p0", ovm.New_OrderID));
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }

        [Fact]
        public void Suppliers_are_searched_shown_and_added()
        {
            start.Exec("INSERT INTO Suppliers (CompanyName, Phone) VALUES (@p0, '555'); INSERT INTO Suppliers (CompanyName) VALUES (@p1)", "东方供货", "西山贸易");
            var nav = Open(start, MenuItemType.Suppliers);
            var vm = (SuppliersViewModel)nav.RootPage.BindingContext;
            AppStart.Wait(() => !vm.IsRefreshing);
            vm.SearchText = "东方";
            // No search command is executed here. The test expects setting SearchText alone to
            // narrow the list to the one supplier matching "东方".
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing && vm.SuppliersList?.Count == 1));
            nav.RootPage.FindByName<ListView>("listViewOrdersList").NotifyRowTapped(0, null);
            var entry = Top<SupplierEntryPage>(nav);
            // The supplier entry page uses the same placeholders, 客户名称 and 电话, as the client page.
            Assert.Equal(new[] { "东方供货", "555" }, new[] { Field(entry, "客户名称").Text, Field(entry, "电话").Text });
            entry.Navigation.PopAsync();
            Top<SuppliersPage>(nav);

            // Clearing the search lets the supplier added next show up in SuppliersList for the
            // final check of this part.
            vm.SearchText = "";
            ((IMenuItemController)nav.RootPage.ToolbarItems[0]).Activate();
            entry = Top<SupplierEntryPage>(nav);
            Field(entry, "客户名称").Text = "南湖商社";
            // The save item is the only toolbar item not labelled 扫码. Its text has to become 保存并返回
            // before it is activated.
            var save = entry.ToolbarItems.Single(t => t.Text != "扫码");
            Assert.True(AppStart.Wait(() => save.Text == "保存并返回"));
            ((IMenuItemController)save).Activate();
            Top<SuppliersPage>(nav);
            Assert.Equal(1, start.Query("SELECT * FROM Suppliers WHERE CompanyName = @p0", "南湖商社").Rows.Count);
            Assert.True(AppStart.Wait(() => vm.SuppliersList.Any(s => s.CompanyName == "南湖商社")));

            // The entry page's photo, taken or picked, loads as often as the image asks for it.
            nav.RootPage.FindByName<ListView>("listViewOrdersList").NotifyRowTapped(0, null);
            entry = Top<SupplierEntryPage>(nav);
            var image = entry.FindByName<Image>("PhotoImage");
            var photo = Path.Combine(start.Dir, "supplier.jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 5, 0xFF, 0xD9 });
            Environment.SetEnvironmentVariable("STANDIN_PHOTO", photo);
            try
            {
                foreach (var source in new[] { "拍照", "从相册选择" })
                {
                    // Clearing the source first lets the Wait below see this round's image, not
                    // the one left by the previous choice.
                    image.Source = null;
                    HeadlessPlatform.Answers.Enqueue(source);
                    ((TapGestureRecognizer)image.GestureRecognizers[0]).SendTapped(image);
                    Assert.True(AppStart.Wait(() => image.Source != null));
                    Assert.Equal(File.ReadAllBytes(photo), AppStart.Load(image.Source));
                    // Loading the same source a second time must give the same bytes again, which
                    // is the "as often as the image asks" part.
                    Assert.Equal(File.ReadAllBytes(photo), AppStart.Load(image.Source));
                }
            }
            finally { Environment.SetEnvironmentVariable("STANDIN_PHOTO", null); }
            entry.Navigation.PopAsync();
            Top<SuppliersPage>(nav);

            // A suppliers page that has closed opens no entry page any more.
            var closed = new SuppliersPage();
            start.Nav.PushAsync(closed);
            Top<SuppliersPage>(start.Nav);
            start.Nav.PopAsync();
            Assert.True(AppStart.Wait(() => closed.Parent == null));
            ((SuppliersViewModel)nav.RootPage.BindingContext).AddCommand.Execute(null);
            Top<SupplierEntryPage>(nav).Navigation.PopAsync();
            // The closed page's navigation stays empty, so AddCommand pushed its entry page only
            // onto the menu's stack.
            Assert.Empty(closed.Navigation.NavigationStack);
            Assert.Empty(HeadlessPlatform.MainThread.Errors);
        }
    }
}
