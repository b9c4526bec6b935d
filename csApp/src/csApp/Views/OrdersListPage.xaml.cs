/*
 * Shows a list of orders between two picked dates, filtered by a status picker and free search
 * text, together with a totals list. Searching, filtering, pull-to-refresh and each appearance of
 * the page all run 初始化. It builds SQL condition text from the controls and awaits two queries on
 * the shared IPos service. Tapping a row or the new button opens an OrderPage. Choosing a month
 * only rewrites the two dates and does not query by itself.
 */
using System;
using System.Diagnostics;
using csApp.Models;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersListPage : ContentPage
    {
        /// <summary>
        /// Resolved from the app-wide service provider when the page is constructed, so this page
        /// uses the same IPos registration as any other code that asks that provider.
        /// </summary>
        readonly IPos 全局Pos = Startup.serviceProvider.GetRequiredService<IPos>();

        private string 下单时间 = DateTime.Now.ToString();

        public OrdersListPage()
        {
            InitializeComponent();

            date1.Date = DateTime.Now;
            date2.Date = DateTime.Now;

            searchBar.SearchButtonPressed += (s, e) =>
            {
                初始化();
            };

            btn_Search.Clicked += (s, e) =>
            {
                初始化();
            };

            btnFiter.Clicked += (s, e) =>
            {
                初始化();
            };

            listViewOrdersList.Refreshing += (s, e) =>
            {
                初始化();
            };

            btnNew.Clicked += async (s, e) =>
            {
                Order ord = 全局Pos.销售新建单据();
                await Navigation.PushAsync(new OrderPage(ord));
            };

            listViewOrdersList.ItemTapped += async (s, e) =>
            {
                if (e.Item != null)
                {
                    await Navigation.PushAsync(new OrderPage(e.Item as Order));
                }
            };

            pickerDates.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Index 0 to 11 stands for January to December. A cleared picker (-1) or any other
                // index leaves the dates unchanged.
                if (pickerDates.SelectedIndex < 0 || pickerDates.SelectedIndex > 11)
                    return;

                DateTime 首天 = new DateTime(date1.Date.Year, pickerDates.SelectedIndex + 1, 1);

                // One month ahead, minus one day, gives the month's last day whatever its length.
                // For index 1 this runs from the first of February to the 28th or 29th.
                DateTime 末天 = 首天.AddMonths(1).AddDays(-1);

                date1.Date = 首天;
                date2.Date = 末天;
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            初始化();
        }

        private async void 初始化()
        {
            // Shows the refresh spinner for the whole rebuild. It is cleared only after both
            // queries return.
            listViewOrdersList.IsRefreshing = true;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            string 状态 = "";
            // With no status chosen, a default status condition is used instead of none.
            if (pickerStatus.SelectedItem == null || pickerStatus.SelectedItem.ToString() == "")
                状态 = " and (Orders.Status=N'服务中' or Orders.Status like N'锁定中%')";
            else
            {
                状态 = pickerStatus.SelectedItem.ToString();
                switch (状态)
                {
                    case "全部":
                        状态 = "";
                        break;
                    case "网络订单":
                        状态 = " and (Orders.Status=N'服务中')";
                        break;
                    case "新网络订单":
                        状态 = " and (Orders.Status=N'服务中')";
                        break;
                    default:
                        // Any other label is cut to its first three characters and matched as a
                        // prefix. A five-character label therefore matches every status that
                        // begins with its first three characters.
                        if (状态.Length > 3)
                            状态 = 状态.Substring(0, 3);
                        状态 = " and (Orders.Status like N'" + 状态 + "%')";
                        break;
                }
            }
            // Doubling single quotes keeps the keyword inside the quoted literals. Null text adds
            // no clause, while empty text adds one that matches every row.
            var 关键字 = searchBar.Text?.Replace("'", "''");
            var 查询条件 = 关键字 == null
                ? ""
                : @" and (
Customers.CompanyName like N'%" + 关键字 + @"%' or 
Customers.Phone like N'%" + 关键字 + @"%' or 
Customers.TaxNumber like N'%" + 关键字 + @"%' or 
Customers.VIPID like N'%" + 关键字 + @"%' or 
Orders.OrderID like '%" + 关键字 + @"%' or 
Orders.AlbaranID like '%" + 关键字 + @"%' or 
Orders.FacturaID like '%" + 关键字 + @"%' or 
Orders.Remark like N'%" + 关键字 + @"%' or 
Orders.ShipAddress like N'%" + 关键字 + @"%' or 
Config.UserID like '%" + 关键字 + @"%' 
)";

            // Both queries get the same combined condition. Only the row list is given an
            // ordering.
            listViewOrdersList.ItemsSource
                = await 全局Pos.日报表Async(
                    date1.Date, date2.Date, 查询条件 + 状态, " ORDER BY Orders.OrderDate,Orders.OrderID");
            listViewOrdersListTotal.ItemsSource
                = await 全局Pos.日报表合计Async(
                    date1.Date, date2.Date, 查询条件 + 状态, "");

            sw.Stop();
            Console.WriteLine("\r\n*** async 初始化 OrdersListPage  耗时:{0}毫秒", sw.ElapsedMilliseconds); //显示时间
            listViewOrdersList.IsRefreshing = false;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null parent means the page has been removed from its container, so it releases its
            // binding context.
            if (Parent == null)
                DisposeBindingContext();
        }

        protected void DisposeBindingContext()
        {
            BindingContext = null;
            MessagingCenter.Send<OrdersListPage>(this, 常量.MsgType.注销.ToString());
        }
    }
}
