using System.Collections;
using System.Linq;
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
    /// <summary>A product list and an order open both in a menu's stack and in the home page's.</summary>
    [Collection("MsSQL")]
    public class StackTests : IClassFixture<AppStart>
    {
        readonly AppStart start;
        public StackTests(AppStart start) => this.start = start;

        /// <summary>Searches the page on top of the stack for S1 and gives back its list.</summary>
        static ListView Search(NavigationPage nav, string list)
        {
            var vm = (BaseViewModel)nav.CurrentPage.BindingContext;
            var view = nav.CurrentPage.FindByName<ListView>(list);
            Assert.True(Wait(() => !vm.IsRefreshing));
            vm.SearchText = "S1";
            vm.搜索Command.Execute(null);
            Assert.True(Wait(() => !vm.IsRefreshing && (view.ItemsSource as IList)?.Count == 1));
            return view;
        }

        [Fact]
        public void A_list_or_order_in_two_stacks_opens_a_tapped_row_only_in_its_own_and_after_the_other_closes() => OnMainThread(() =>
        {
            start.LogIn();
            start.Exec("INSERT INTO Products (BarCode, ProductName, UnitPrice, QuantityPerUnit) VALUES ('S1', N'雨伞', 9, 1)");
            var home = Open(start, MenuItemType.Home);
            // Back to the home page, which closes the pages above it; then its button for the page.
            void Home() { Open(start, MenuItemType.Home).PopToRootAsync(); Top<HomePage>(home); }
            void FromHome(System.Type page) { Home(); ((HomeViewModel)home.RootPage.BindingContext).NavigateCommand.Execute(page); }
            void New(NavigationPage nav) => ((IMenuItemController)Top<OrdersListPage>(nav).ToolbarItems.Single(t => t.Text == " 新单 ")).Activate();

            var products = Open(start, MenuItemType.Products);
            var productList = Search(products, "listViewProducts");
            FromHome(typeof(ProductsPage));
            Top<ProductsPage>(home);
            Search(home, "listViewProducts").NotifyRowTapped(0, null);
            Top<ProductEntryPage>(home);

            var sales = Open(start, MenuItemType.Orders);
            New(sales);
            Top<OrderPage>(sales);
            var lines = Search(sales, "listViewOrdersList");
            FromHome(typeof(OrdersListPage)); // closes the home page's product list
            New(home);
            Top<OrderPage>(home);
            Search(home, "listViewOrdersList").NotifyRowTapped(0, null);
            Top<OrdersProductEntryPage>(home);
            Thread.Sleep(200);
            Assert.Equal(new[] { 1, 2 }, new[] { products, sales }.Select(n => n.Navigation.NavigationStack.Count));

            // Settling the home page's order (确认出单) pops that order only; the 销售 menu's stays.
            home.PopAsync();
            ((OrderViewModel)Top<OrderPage>(home).BindingContext).确认单据按钮.Execute(null);
            HeadlessPlatform.Answers.Enqueue("现金");
            ((OrderFinViewModel)Top<OrderFinPage>(home).BindingContext).执行Command.Execute("FinishOrder");
            Top<OrdersListPage>(home);
            Thread.Sleep(200);
            Assert.Equal(2, sales.Navigation.NavigationStack.Count);

            // With the home page's order closed, the menus' list and order still open a row.
            Home();
            Open(start, MenuItemType.Products);
            productList.NotifyRowTapped(0, null);
            Top<ProductEntryPage>(products);
            Open(start, MenuItemType.Orders);
            lines.NotifyRowTapped(0, null);
            Top<OrdersProductEntryPage>(sales);
        });
    }
}
