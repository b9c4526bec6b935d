/*
 * Drives one open sales order. It loads the order's lines filtered by search text, scanned barcode
 * or category, keeps a footer of totals, and steps line quantities up or down. The constructor
 * builds the commands, starts the totals and line queries without waiting, and then subscribes to
 * messages. Those messages cover a chosen client, checkout, refreshes from the line page and row
 * taps. ContextOrder and New_OrderID are the state every handler shares. A 注销 message from its own
 * OrderPage removes every subscription, this one included.
 */
using DORVOLIO.Core;
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using csApp.Views;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using MsgType = csApp.Models.常量.MsgType;

namespace DORVOLIO.ViewModels
{
    public class OrderViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        public INavigation Navigation { get; set; }
        /// <summary>
        /// Set on each search: true when 状态 is "服务中" or starts with "锁定中" (case ignored), and
        /// passed to the line query.
        /// </summary>
        public bool 可编辑 { get; set; }
        bool orderInfoBoxVisiable;
        public bool OrderInfoBoxVisiable { get => orderInfoBoxVisiable; set => SetProperty(ref orderInfoBoxVisiable, value); }

        /// <summary>
        /// Copied from ContextOrder.OrderID at construction; every query and write here uses it,
        /// and checkout messages are matched against it.
        /// </summary>
        public int New_OrderID { get; set; }


        Order contextOrder;
        public Order ContextOrder
        { get => contextOrder; set => SetProperty(ref contextOrder, value); }

        public ICommand 单据头按钮 { get; }
        public ICommand 确认单据按钮 { get; }

        public ICommand 客户按钮 { get; }
        public ICommand 下单加按钮 { get; }
        public ICommand 下单减按钮 { get; }
        /// <summary>
        /// Title prefix: 价格方式 in parentheses unless it is empty, "0" or "1"; e.g. "2" gives "(2)",
        /// "1" gives "".
        /// </summary>
        public string PriceTypeStr()
        {
            if (!string.IsNullOrEmpty(ContextOrder.价格方式) && ContextOrder.价格方式 != "0" && ContextOrder.价格方式 != "1")
                return "(" + ContextOrder.价格方式 + ")";
            return "";
        }

        /// <summary>
        /// Same rule as PriceTypeStr without parentheses; the result is handed to the line query.
        /// </summary>
        public string PriceType()
        {
            if (!string.IsNullOrEmpty(ContextOrder.价格方式) && ContextOrder.价格方式 != "0" && ContextOrder.价格方式 != "1")
                return ContextOrder.价格方式;
            return "";
        }

        public OrderViewModel(Order contextOrder,INavigation navigation)
        {           
            Navigation = navigation;
			
			ContextOrder = contextOrder;
            // ContextOrder must be set first, since PriceTypeStr reads it; a 客户ID of "0" gives the
            // title "开单", otherwise prefix plus client name.
            Title = ContextOrder.客户ID.Equals("0") ? "开单" : (PriceTypeStr() + ContextOrder.客户名称);
            单据头按钮 = new Command(() => 单据头切换());
            确认单据按钮 = new Command(() => 确认单据());

            客户按钮 = new Command(() => 客户());
            下单加按钮 = new Command<int>((int id) =>  下单(id));
            下单减按钮 = new Command<int>((int id) => 下单(id,"-"));


            // Set before the totals and search calls below, which both read it; Items starts empty
            // so bindings and 下单 see a list before the query returns.
            New_OrderID = ContextOrder.OrderID;
            Items = new List<OrderDetails>();
            状态List = MarketingNO.状态List;
            // Both are async void, so the constructor returns before either result arrives.
            刷新单据合计();
            搜索();

            订阅();
        }

        List<OrderDetails> items;
        public List<OrderDetails> Items
        { get => items; set => SetProperty(ref items, value); }

        List<OrderFoots> itemsFoot;
        public List<OrderFoots> ItemsFoot
        { get => itemsFoot; set => SetProperty(ref itemsFoot, value); }

        public string[] 状态List { get; }

        public DORVOLIO.Models.Categories 选择类别 { get; set; }
        
        public override void 搜索()
        {
            初始化();
        }

        /// <summary>
        /// -1 means no category chosen; the setter reruns the search on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        int pickerCategorySelectedIndex = -1;
        public int PickerCategorySelectedIndex 
        {
            get => pickerCategorySelectedIndex;
            set
            {
                SetProperty(ref pickerCategorySelectedIndex, value);
                搜索();
            }
        }

        async void 初始化()
        {
            // A call made while a query is running returns at once and is not queued, so its
            // filter takes effect only on the next search.
            if (IsRefreshing)
                return;
            IsRefreshing = true;
            try
            {
                string searchwords = SearchText ?? "";
                可编辑 = (ContextOrder.状态.Equals("服务中") || ContextOrder.状态.StartsWith("锁定中", StringComparison.OrdinalIgnoreCase));

                string column = "";
                if (PickerCategorySelectedIndex != -1)
                {
                    // The picker index is a position in 公共.类别IDlist; an ID of -1 adds no filter,
                    // else e.g. ID 5 appends " and Products.CategoryID=5".
                    int CategoryID = 公共.类别IDlist[PickerCategorySelectedIndex];
                    if (CategoryID != -1)
                    {
                        column = $" and Products.CategoryID={CategoryID}";
                    }
                }

                Items = await 全局Pos.销售商品查询Async(searchwords, New_OrderID, 可编辑,false,column,PriceType());
            }
            finally
            {
                // Reset in finally so a failed query does not block later searches.
                IsRefreshing = false;
            }
        }

        private async void 刷新单据合计()
        {
            ItemsFoot = await 全局Pos.单据票脚Async(New_OrderID);
        }

        string _扫描结果;
        public override string 扫描结果
        {
            get { return _扫描结果; }
            set
            {
                SetProperty(ref _扫描结果, value);
                // A scanned code becomes the search text and reruns the search.
                SearchText = 扫描结果;
                搜索();
            }
        }

        void 单据头切换()
        {
            OrderInfoBoxVisiable = !OrderInfoBoxVisiable;
        }

        async void 确认单据()
        {
            await Navigation.PushAsync(new OrderFinPage(ContextOrder));
        }

        async void 客户()
        {
            await Navigation.PushAsync(new ClientsPage(ContextOrder.客户ID.ToString()));
        }

        // The line-tap and client handlers act only on messages from this order's own navigation
        // stack: an order under the menu and one under the home page can be open at once.
        public void 订阅()
        {
            // arg[0] is the client ID and arg[1] its name; single quotes in the ID are doubled
            // before it goes into the update text, then the header is reloaded and the title
            // rebuilt.
            MessagingCenter.Subscribe<ClientEntryViewModel, string[]>(this, MsgType.SelectClient.ToString(), async (sender, arg) => {
                // Only a client chosen in this order's own navigation stack.
                if (!同栈(sender.Navigation, Navigation)) return;
                string SQL_CMD_1 = $"Update Orders set CustomerID=N'{arg[0]?.Replace("'", "''")}' where OrderID={ContextOrder.OrderID}";
                await 全局Pos.SQL_quiry1A(SQL_CMD_1, false);
                ContextOrder.客户ID = arg[0];
                ContextOrder.客户名称 = arg[1];

                //刷新当前单据对象
                ContextOrder = 全局Pos.销售单据头(ContextOrder.OrderID);

                Title = ContextOrder.客户ID.Equals("0") ? "开单" : PriceTypeStr() + ContextOrder.客户名称;
            });

            MessagingCenter.Subscribe<OrderFinViewModel,int>(this, MsgType.FinOrders.ToString(), async (sender, arg) => {
                // Only this order's own checkout. Its page is popped before it sends, so its
                // stack is empty by then; the order ID is compared instead.
                if (arg != New_OrderID) return;
                // Shows the info box and reloads the header, then asks: the first button pops back
                // to the order list, the second reruns the line search.
                OrderInfoBoxVisiable = true;
                ContextOrder = 全局Pos.销售单据头(ContextOrder.OrderID);

                //询问用户需求
                var result = await Application.Current.MainPage.DisplayAlert($"确认出单 ", $"{arg}", "返回单据列表", "停留本页");
                if (result)
                    await Navigation.PopAsync();
                else
                    搜索();
            });

            //正常退回
            MessagingCenter.Subscribe<OrderFinViewModel,int>(this, MsgType.Refresh.ToString(), (sender, arg) => {
                OrderInfoBoxVisiable = true;
                ContextOrder = 全局Pos.销售单据头(ContextOrder.OrderID);
            });


            // Reloads footer and lines, then awaits the order sums into ContextOrder.
            MessagingCenter.Subscribe<OrdersProductViewModel>(this, MsgType.Refresh.ToString(), async (sender) => {
                刷新单据合计();
                搜索();

                //更新合计， 清算-票头的合计值更新，  刷新显示
                ContextOrder = await 全局Pos.销售单据合计(New_OrderID.ToString(),ContextOrder);


            });
			
            MessagingCenter.Subscribe<OrderListViewItemTappedBehavior, OrderDetails>(this, MsgType.ItemTapped.ToString(), async (sender, arg) =>
            {
                if (!同栈(sender.Navigation, Navigation)) return;
                await Navigation.PushAsync(new OrdersProductEntryPage(arg));
            });

            // On 注销 from its own OrderPage, all subscriptions are removed.
            MessagingCenter.Subscribe<OrderPage>(this, MsgType.注销.ToString(), (sender) => {
                // Compares the references directly rather than through 同栈.
                if (sender.Navigation != Navigation) return;
                MessagingCenter.Unsubscribe<ClientEntryViewModel, string[]>(this, MsgType.SelectClient.ToString());
                MessagingCenter.Unsubscribe<OrderFinViewModel, int>(this, MsgType.FinOrders.ToString());
                MessagingCenter.Unsubscribe<OrderFinViewModel, int>(this, MsgType.Refresh.ToString());
                MessagingCenter.Unsubscribe<OrdersProductViewModel>(this, MsgType.Refresh.ToString());
                MessagingCenter.Unsubscribe<OrderListViewItemTappedBehavior, OrderDetails>(this, MsgType.ItemTapped.ToString());
                MessagingCenter.Unsubscribe<OrderPage>(this, MsgType.注销.ToString());
            });
        }

        /// <summary>
        /// ID is the row's index in Items, not a product ID; the step is the line's
        /// QuantityPerUnit, e.g. 12 with step 6 gives 18 for "+" and 6 for "-".
        /// </summary>
        private async void 下单(int ID, string 操作 = "+")
        {
            // The cast drops any fraction of the stored quantity.
            int quantity = (int)Items[ID].数量;
            int SQL_Step = Items[ID].QuantityPerUnit;
            double SQL_UnitPrice = Items[ID].价格;
            string SQL_BarCode = Items[ID].条码;
            switch (操作)
            {
                //	Decrement
                case "-":
                    if (quantity == 0) return;
                    quantity -= SQL_Step;
                    break;
                case "+":
                    quantity += SQL_Step;
                    break;
                default:
                    break;
            }
            // The row changes in memory before the awaited writes below.
            Items[ID].数量 = quantity;

            // Order of steps: write the line, call 销售单据结账 with false, then reload footer and
            // header sums.
            await 全局Pos.销售商品下单Async(New_OrderID.ToString(), quantity, SQL_BarCode, SQL_UnitPrice, "");
            await 全局Pos.销售单据结账(New_OrderID, false);

            刷新单据合计();
            ContextOrder = await 全局Pos.销售单据合计(New_OrderID.ToString(), ContextOrder);
        }
    }
}
