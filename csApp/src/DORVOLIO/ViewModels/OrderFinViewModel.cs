/*
 * Turns a checkout page's button commands into print and settlement calls on 全局Pos, all keyed by
 * the order id copied from the context order at construction. 执行Command hands each view string to
 * 执行. Print commands ask for confirmation, await the print in the chosen mode, send a 震动 message
 * and report completion. The finish path saves the remark, takes a payment choice, prints, settles
 * with a code and label pair for that choice, locks editing, then offers follow-up prints or a
 * return. It ends by sending FinOrders with the id. Pops use the navigation passed to the
 * constructor.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using System;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using static csApp.Models.常量;

namespace DORVOLIO.ViewModels
{
    /// <summary>
    /// Checkout page model: takes the payment method, closes the order and prints.
    /// </summary>
    public class OrderFinViewModel : BaseViewModel
    {

        public INavigation Navigation { get; set; } = null;

        public Order ContextOrder { get; set; }
        /// <summary>
        /// Copied once in the constructor; every print and settlement below uses this copy, not
        /// ContextOrder.OrderID.
        /// </summary>
        public int New_OrderID { get; set; } = 0;



        private bool _可编辑;
        /// <summary>
        /// Set through SetProperty so a bound view updates when FinishOrder switches it off after
        /// payment.
        /// </summary>
        public bool 可编辑
        {
            get => _可编辑;
            set => SetProperty(ref _可编辑, value);
        }

        public OrderFinViewModel(Order contextOrder, INavigation navigation)
        {
            Navigation = navigation;
            Title = "出单";
            ContextOrder = contextOrder;
            // The constructor dereferences contextOrder and its 状态, so both must be non-null.
            New_OrderID = ContextOrder.OrderID;
            // Editing is allowed only while the order is in service or locked.
            可编辑 = ContextOrder.状态.Equals("服务中") ||
                    ContextOrder.状态.StartsWith("锁定中", StringComparison.OrdinalIgnoreCase);

            // The command parameter from the view becomes 命令, which must be non-null because 执行
            // calls Equals on it.
            执行Command = new Command<string>((string 命令) => 执行(命令));
        }

        public ICommand 执行Command { get; private set; }

        /// <summary>
        /// async void so it can serve both as the command body and as a fire-and-forget call from
        /// the FinishOrder follow-up menu.
        /// </summary>
        private async void 执行(string 命令)
        {
            // Command strings come from the view; an unknown string does nothing.
            if (命令.Equals("btnPrint"))
            {
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认打印小票(IP直连)吗?", null, "确定", "取消"))
                {
                    // The IP-direct print takes the id as a string, with empty strings for its
                    // other two arguments.
                    await 全局Pos.PrintAsync("", this.New_OrderID.ToString(),"");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印完成", null, "确定");
                }
            }
            else if (命令.Equals("btnPrintTicket"))
            {
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认打印小票吗?", null, "确定", "取消"))
                {
                    // The same PrintA4Async call serves the ticket and A4 buttons; only the mode
                    // string differs: "printTicket", "print", "print2" or "print3".
                    await 全局Pos.PrintA4Async(this.New_OrderID, "printTicket");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印小票完成", null, "确定");
                }
            }

            else if (命令.Equals("btnPrintA4"))
            {
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认打印A4吗?", null, "确定", "取消"))
                {
                    await 全局Pos.PrintA4Async(this.New_OrderID, "print");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印A4完成", null, "确定");
                }
            }
            else if (命令.Equals("btnPrintA4_2"))
            {
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认打印A4(通道2)吗?", null, "确定", "取消"))
                {
                    await 全局Pos.PrintA4Async(this.New_OrderID, "print2");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印A4(通道2)完成", null, "确定");
                }
            }
            else if (命令.Equals("btnPrintA4_3"))
            {
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认打印A4(通道3)吗?", null, "确定", "取消"))
                {
                    await 全局Pos.PrintA4Async(this.New_OrderID, "print3");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印A4(通道3)完成", null, "确定");
                }
            }
            else if (命令.Equals("SaveRemark"))
            {
                // Saving the remark also settles the order with a false flag and cash as the
                // method, then leaves the page.
                全局Pos.销售ReplaceRemark(New_OrderID.ToString(), ContextOrder.备注);
                // Awaited before the pop, so the page leaves only after settlement completes.
                await 全局Pos.销售单据结账(New_OrderID, false, "Cash", "Dinero.");
                await Navigation.PopAsync();
                // Refresh carries the id, so subscribers can reload this order after the page is
                // gone.
                MessagingCenter.Send(this, MsgType.Refresh.ToString(), this.New_OrderID);
            }
            else if (命令.Equals("FinishOrder"))
            {
                全局Pos.销售ReplaceRemark(New_OrderID.ToString(), ContextOrder.备注);
                // Cancelling or dismissing the sheet leaves the order as it is.
                var action = await Application.Current.MainPage.DisplayActionSheet(
                    "收款方式",
                    "取消",
                    null,
                    "现金", "刷卡", "转账", "其他","欠款");
                // DisplayActionSheet returns null when dismissed and the cancel label when cancel
                // is chosen; both leave before anything is printed or settled.
                if (action == null || action == "取消") return;
                if (await Application.Current.MainPage.DisplayAlert(
                    "确认收款方式", action, "确定", "取消"))
                {
                    // The receipt is printed before settlement, so it shows the state before the
                    // payment is recorded.
                    await 全局Pos.PrintAsync("", New_OrderID.ToString(), "");
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    await Application.Current.MainPage.DisplayAlert("打印完成", null, "确定");
                    // Each label maps to a payment code and text pair; e.g. choosing 转账 settles
                    // with "Bank" and "Prepago.".
                    switch (action)
                    {
                        case "取消": return;
                        case "现金":
                            await 全局Pos.销售单据结账(New_OrderID,true, "Cash", "Dinero.");
                            break;
                        case "刷卡":
                            await 全局Pos.销售单据结账(New_OrderID, true, "VISA", "VISA.");
                            break;
                        case "转账":
                            await 全局Pos.销售单据结账(New_OrderID, true, "Bank", "Prepago.");
                            break;
                        case "其他":
                            await 全局Pos.销售单据结账(New_OrderID, true, "PayOthers", "Otros.");
                            break;
                        case "欠款":
                            // Debt settles with an empty payment code and label.
                            await 全局Pos.销售单据结账(New_OrderID,true, "", "");
                            break;
                        default:
                            break;
                    }
                    MessagingCenter.Send(this, MsgType.震动.ToString());
                    // Editing locks after any confirmed payment, including 欠款.
                    可编辑 = false;
                    // A null button is omitted, so channel 2 and 3 appear only when enabled in the
                    // settings.
                    var action2 = await Application.Current.MainPage.DisplayActionSheet(
                         "结账后续操作", "返回前页", null,
                         "留在本页", "打印小票", "打印A4",
                         公共.appSetting.PrintA4_2 ? "打印A4(通道2)" : null,
                         公共.appSetting.PrintA4_3 ? "打印A4(通道3)" : null);
                    // A dismissed sheet gives null and falls to default, which, like 留在本页, keeps
                    // the page open.
                    switch (action2)
                    {
                        case "留在本页":

                            break;
                        case "打印小票":
                            // Not awaited, so its dialogs overlap with the FinOrders message sent
                            // below.
                            执行("btnPrint");
                        break;
                        case "打印A4":
                            执行("btnPrintA4");
                            break;
                        case "打印A4(通道2)":
                            执行("btnPrintA4_2");
                            break;
                        case "打印A4(通道3)":
                            执行("btnPrintA4_3");
                            break;
                        case "返回前页":
                            // The page is popped before FinOrders is sent below, so subscribers
                            // receive it after the return.
                            await Navigation.PopAsync();
                            break;
                        default:
                            break;
                    }

                    // Sent after every confirmed payment, even when the page was already popped.
                    MessagingCenter.Send(this, MsgType.FinOrders.ToString(), this.New_OrderID);
                }
            }
        }

    }
}
