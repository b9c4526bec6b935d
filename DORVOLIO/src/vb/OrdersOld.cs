using System;
using System.Globalization;
using DORVOLIO.Core;
using static DORVOLIO.vb.MsSQL;

namespace DORVOLIO.vb
{
    /// <summary>
    /// Sales documents: Orders with their [Order Details] lines, and the sale log.
    /// </summary>
    public static class OrdersOld
    {
        public static void Set_log_sale(int OrderID, string Remark, int 代码, string IP, string 附加)
        {
            SQL参数("insert into SaleLog (OrderID, Remark, EmployeeID, IP, LogDate) values (@p0, @p1, @p2, @p3, GETDATE())",
                OrderID, Remark ?? "", AuthoritysOld.EmployeeID ?? 0, IP ?? "");
        }

        /// <summary>
        /// Opens an order in service (服务中) for the staff member who is logged in and returns its id,
        /// or 0. 日志 goes to the sale log.
        /// </summary>
        public static int NewOrder(string CustomerID, string 日志, string Remark, string IP)
        {
            string id = SQL参数(@"insert into Orders (OrderDate, CustomerID, Status, EmployeeID, SubTotal, Receivd, Remark, ShipAddress)
values (GETDATE(), @p0, N'服务中', @p1, 0, 0, @p2, @p3) select scope_identity()",
                Tools.IsNumeric(CustomerID, true) ? int.Parse(CustomerID) : 0, AuthoritysOld.EmployeeID ?? 0, Remark ?? "", IP ?? "");
            int OrderID = Tools.IsNumeric(id, true) ? int.Parse(id) : 0;
            if (OrderID != 0) Set_log_sale(OrderID, 日志, 0, "", "");
            return OrderID;
        }

        /// <summary>
        /// Adds a line of the product with this barcode. An empty Discount takes the product's.
        /// </summary>
        public static void SaveDetailsII(string OrderID, string BarCode, int Qty, double UnitPrice, string Discount)
        {
            if (Qty == 0) return;
            SQL参数(@"insert into [Order Details] (OrderID, ProductID, BarCode, ProductName, UnitPrice, Quantity, Discount, Tax, QuantityPerUnit)
select top 1 @p0, ProductID, BarCode, ProductName, @p1, @p2, " + (Tools.IsNumeric(Discount, true) ? "@p4" : "isnull(Discount,0)") +
                @", isnull(Tax,0), isnull(QuantityPerUnit,1) from Products where BarCode=@p3",
                int.Parse(OrderID), UnitPrice, Qty, BarCode ?? "", Tools.IsNumeric(Discount, true) ? int.Parse(Discount) : 0);
        }

        /// <summary>
        /// Totals the lines into SubTotal, rounded to 小数位. With isCheckout the order is settled:
        /// the total is received in the column of the method (Cash, VISA, Bank or PayOthers), or
        /// nothing for "" (debt), and the status becomes 已结账. Returns the total.
        /// </summary>
        public static string FinOrders(int OrderID, bool isCheckout, bool 更新, string 收款方式, string 收款方式说明, int 小数位, string 附加, bool 打印)
        {
            string 合计 = SQL参数("select isnull(sum(UnitPrice*Quantity*(100-Discount)/100),0) from [Order Details] where OrderID=@p0", OrderID);
            double total = Math.Round(Tools.IsNumeric(合计) ? double.Parse(合计) : 0, 小数位);
            if (!isCheckout)
            {
                SQL参数("update Orders set SubTotal=@p1 where OrderID=@p0", OrderID, total);
            }
            else
            {
                收款方式 = 收款方式 ?? "";
                SQL参数("update Orders set SubTotal=@p1, Receivd=@p2, Cash=@p3, VISA=@p4, Bank=@p5, PayOthers=@p6, Status=N'已结账' where OrderID=@p0",
                    OrderID, total, 收款方式 == "" ? 0 : total,
                    收款方式 == "Cash" ? total : 0, 收款方式 == "VISA" ? total : 0, 收款方式 == "Bank" ? total : 0, 收款方式 == "PayOthers" ? total : 0);
                Set_log_sale(OrderID, "结账 " + total.ToString(CultureInfo.InvariantCulture) + " " + 收款方式说明, 0, "", "");
            }
            return total.ToString();
        }

        public static void ReplaceRemark(string OrderID, string Remark, string 附加1, string 附加2)
        {
            SQL参数("update Orders set Remark=@p1 where OrderID=@p0", int.Parse(OrderID), Remark ?? "");
        }
    }

    /// <summary>
    /// Purchase documents: Purchases with their [Purchase Details] lines. Closing one adds its
    /// quantities to the stock.
    /// </summary>
    public static class PurchaseOld
    {
        /// <summary>
        /// Returns the new document's id, or 0.
        /// </summary>
        public static int NewPucharse(string OrderOnlineTxt, int SupplierID, string Remark, string IP)
        {
            string id = SQL参数(@"insert into Purchases (PurchaseDate, SupplierID, Status, OrderOnline, Remark, IP)
values (GETDATE(), @p0, N'服务中', @p1, @p2, @p3) select scope_identity()",
                SupplierID, OrderOnlineTxt ?? "", Remark ?? "", IP ?? "");
            return Tools.IsNumeric(id, true) ? int.Parse(id) : 0;
        }

        /// <summary>
        /// Adds a line of the product with this barcode: Qty units plus whole packs and boxes.
        /// </summary>
        public static void SavePucharseDetails(string id, string BarCode, int Qty, int Bultos, int Bultos2nd)
        {
            SQL参数(@"insert into [Purchase Details] (PurchaseID, ProductID, BarCode, Quantity, UnitPrice)
select top 1 @p0, ProductID, BarCode, @p2 + @p3 * isnull(QuantityPerUnit,1) + @p4 * isnull(QuantityPerUnit2nd,1), isnull(PricePurchase,0)
from Products where BarCode=@p1", int.Parse(id), BarCode ?? "", Qty, Bultos, Bultos2nd);
        }

        /// <summary>
        /// Closes the document once: its quantities go into Products.UnitsInStock.
        /// </summary>
        public static string FinPurchase(int id, int 模式)
        {
            return SQL参数(@"update Products set UnitsInStock = isnull(UnitsInStock,0) +
 (select sum(Quantity) from [Purchase Details] where PurchaseID=@p0 and [Purchase Details].ProductID=Products.ProductID)
where ProductID in (select ProductID from [Purchase Details] where PurchaseID=@p0)
 and exists (select 1 from Purchases where PurchaseID=@p0 and Status<>N'已结账');
update Purchases set Status=N'已结账', SubTotal=(select isnull(sum(UnitPrice*Quantity),0) from [Purchase Details] where PurchaseID=@p0) where PurchaseID=@p0;
select Status from Purchases where PurchaseID=@p0", id);
        }
    }
}
