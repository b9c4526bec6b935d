/*
 * Edits one order line on its own page: quantity in steps, a price picked from the line's list or
 * typed in, and a view of the product photo. Quantity changes stay in OneItem until 保存. 保存 writes
 * the line with SelectedPrice and the discount, calls 销售单据结账, sends Refresh and pops the page;
 * OrderViewModel answers that Refresh by reloading lines and totals. Picking a different price
 * runs 选择价格 instead, which asks how to apply it and may rewrite the stored price and close the
 * page itself.
 */
using DORVOLIO.Models;
using csApp.Models;
using csApp.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using MsgType = csApp.Models.常量.MsgType;

namespace DORVOLIO.ViewModels
{
    public class OrdersProductViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        public OrderDetails OneItem { get; set; }
        public INavigation Navigation { get; set; }
        public ICommand 查看图片Command { get; }
        public ICommand 保存Command { get; }

        public ICommand 下单加按钮 { get; }

        public ICommand 下单减按钮 { get; }

        /// <summary>
        /// Photos are looked up as 编号.jpg in this subfolder of 公共.FolderPathDSID.
        /// </summary>
        public string 子目录 { get; } = "Product";


        public string 类别 { get; set; }
        public string 状态 { get; set; }


        public List<string> PriceList { get; set; }
        string selectedPrice;
        public string SelectedPrice
        {
            get { return selectedPrice; }
            set
            {
                // 选择价格 runs only when the value really changes; assigning the field directly
                // bypasses it.
                if (SetProperty(ref selectedPrice, value))
                {
                    选择价格();
                }
            }
        }

        private bool discountEnable;
        public bool DiscountEnable
        {
            get { return discountEnable; }
            set { SetProperty(ref discountEnable, value); }
        }

        public OrdersProductViewModel(OrderDetails oneItem,INavigation navigation)
        {
            Navigation = navigation;

            Title = "商品详情";
            OneItem = oneItem;

            // -1 means no marketing state, and 状态 then stays null.
            if (OneItem.MarketingNO != -1)
            {
                状态 = MarketingNO.状态List[OneItem.MarketingNO];
            }

            // The name is taken at the same position in 公共.类别list as CategoryID holds in 类别IDlist,
            // or "" when the ID is absent, so both lists must stay parallel.
            类别 = 公共.类别IDlist.IndexOf(OneItem.CategoryID) == -1 ? "" : 公共.类别list[公共.类别IDlist.IndexOf(OneItem.CategoryID)];

            PriceList = OneItem.ToStringList();
            查看图片Command = new Command(() => 查看图片());

            保存Command = new Command(() => 保存());

            // The command parameter is the step size, not a row index.
            下单加按钮 = new Command<int>((SQL_Step) =>
                下单(SQL_Step, "+")
            );
            下单减按钮 = new Command<int>((SQL_Step) =>
                下单(SQL_Step, "-")
            );

            // Adds the current price in N2 form when missing, so the SelectedPrice set next
            // matches a list entry.
            if (PriceList.IndexOf(OneItem.价格.ToString("N2")) == -1)
            {
                PriceList.Add(OneItem.价格.ToString("N2"));
            }
            // This runs 选择价格; for a price with at most two decimals the parsed value equals
            // OneItem.价格, so it returns before any dialog.
            SelectedPrice = OneItem.价格.ToString("N2");

            // Discount editing needs both an editable line and the Purchase_PricePurchase
            // permission.
            DiscountEnable = OneItem.可编辑 && 公共.用户权限.Purchase_PricePurchase;
        }

        void 下单(int SQL_Step,string 操作 = "+")
        {
            int quantity = (int)OneItem.数量;
            switch (操作)
            {
                //	Decrement
                case "-":
                    if (quantity == 0) return;
                    // Clamped at zero: 4 with step 6 gives 0, not -2.
                    quantity = Math.Max(quantity - SQL_Step, 0);
                    break;
                case "+":
                    quantity += SQL_Step;
                    break;
                default:
                    break;
            }
            // Only in memory; nothing is written until 保存.
            OneItem.数量 = quantity;
        }

        private async void 选择价格()
        {
            if (SelectedPrice != null)
            {
                string tstr = SelectedPrice;
                // The "自定价格" entry prompts for a number, prefilled with the current price.
                if (tstr.Equals("自定价格"))
                {
                    tstr = await Application.Current.MainPage.DisplayPromptAsync("自定价格", null, "OK", "Cancel", OneItem.价格.ToString("N2"), -1, Keyboard.Numeric);
                    // A cancelled prompt or a text that is no number keeps the line's price.
                    if (!Core.Tools.IsNumeric(tstr)) tstr = OneItem.价格.ToString("N2");
                    // 保存 uses the typed price, also when the early return below keeps it.
                    selectedPrice = tstr;
                }

                // Quotes in the barcode are doubled for the SQL literal.
                string SQL_BarCode = OneItem.条码?.Replace("'", "''");
                string SQL_OrderID = OneItem.OrderID.ToString();
                // Parsed with the current culture, so an N2 text such as "1,234.50" gives 1234.5.
                double SQL_UnitPrice = double.Parse(tstr);
                //	当价格没变  或者数量为0的时候 直接return;
                if (SQL_UnitPrice == OneItem.价格 || OneItem.数量 == 0) return;

                // Invariant formatting writes the price with a '.' decimal whatever the culture;
                // the query sums this barcode's quantity at the new price in the same order.
                string SQL_ = FormattableString.Invariant($"Select  sum(Quantity) As QuantityTotal  FROM [Order Details] where OrderID={SQL_OrderID} And  BarCode = N'{SQL_BarCode}' and UnitPrice={SQL_UnitPrice}");
                string is_existProduct = 全局Pos.SQL_quiry1(SQL_, true);
                // A non-empty result is taken as an existing line at the new price, and an extra
                // option to switch to its quantity is offered.
                if (is_existProduct.Length > 0)
                {
                    // Shown with N0 and parsed back with AllowThousands below, e.g. 1200 becomes
                    // "1,200" and then 1200 again.
                    is_existProduct = $"{double.Parse(is_existProduct):N0}";
                    var result = await Application.Current.MainPage.DisplayActionSheet($"如何使用新价格({tstr})? \r\n(数量:{is_existProduct})", null, null, "切换到存在的数量", "改为选定价格", "保持原价格", "新开一行");
                    switch (result)
                    {
                        case "切换到存在的数量":
                            OneItem.数量 = int.Parse(is_existProduct, System.Globalization.NumberStyles.AllowThousands);
                            break;
                        case "保持原价格":
                            // Resetting SelectedPrice reruns 选择价格, which returns at the price
                            // check.
                            SelectedPrice = OneItem.价格.ToString("N2");
                            break;
                        case "改为选定价格":
                            {
                                // Moves this barcode's rows in the order from the old price to the
                                // new one; the page then closes without calling 保存.
                                string SQL_CMD_4 = FormattableString.Invariant($"UPDATE [Order Details] SET UnitPrice={SQL_UnitPrice} ") +
                                    FormattableString.Invariant($"WHERE BarCode=N'{SQL_BarCode}' and OrderID={SQL_OrderID} and UnitPrice={OneItem.价格}");
                                全局Pos.SQL_quiry1(SQL_CMD_4, false);
                                OneItem.价格 = SQL_UnitPrice;
                                MessagingCenter.Send(this, MsgType.Refresh.ToString());
                                await Navigation.PopAsync();
                                break;
                            }
                        case "新开一行":
                            // Keeps the new SelectedPrice and zeroes the quantity, so the line is
                            // built up again with the step buttons before 保存.
                            OneItem.数量 = 0;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    var result = await Application.Current.MainPage.DisplayActionSheet($"如何使用新价格({tstr})?", null, null, "改为选定价格", "保持原价格", "新开一行");
                    switch (result)
                    {
                        case "保持原价格":
                            SelectedPrice = OneItem.价格.ToString("N2");
                            break;
                        case "改为选定价格":
                            {
                                string SQL_CMD_4 = FormattableString.Invariant($"UPDATE [Order Details] SET UnitPrice={SQL_UnitPrice} ") +
                                    FormattableString.Invariant($"WHERE BarCode=N'{SQL_BarCode}' and OrderID={SQL_OrderID} and UnitPrice={OneItem.价格}");
                                全局Pos.SQL_quiry1(SQL_CMD_4, false);
                                OneItem.价格 = SQL_UnitPrice;
                                MessagingCenter.Send(this, MsgType.Refresh.ToString());
                                await Navigation.PopAsync();
                                break;
                            }
                        case "新开一行":
                            OneItem.数量 = 0;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The quantity is truncated to int and SelectedPrice is parsed with the current culture.
        /// </summary>
        private async void 保存()
        {
            int quantity = (int)OneItem.数量;
            string Discount = OneItem.折扣.ToString();
            double SQL_UnitPrice = double.Parse(SelectedPrice);
            string SQL_BarCode = OneItem.条码;
            await 全局Pos.销售商品下单Async(OneItem.OrderID.ToString(), quantity, SQL_BarCode, SQL_UnitPrice,Discount);

            await 全局Pos.销售单据结账(OneItem.OrderID, false);
            // OrderViewModel reloads its lines and totals on this message.
            MessagingCenter.Send(this, MsgType.Refresh.ToString());
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Does nothing when no photo exists; otherwise the file is read into memory and its handle
        /// closed before display, and the factory builds a fresh stream from the bytes on each
        /// load.
        /// </summary>
        public override async void 查看图片()
        {
            string photo = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.编号 + ".jpg");
            if (File.Exists(photo))
            {
                var ms = new MemoryStream();
                using (var fs = new FileStream(photo, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                }
                ms.Position = 0;
                var source = ImageSource.FromStream(() => new MemoryStream(ms.ToArray()));
                await Navigation.PushAsync(new PhotoDetailPage()
                {
                    BindingContext = source
                });

            }
        }
    }
}
