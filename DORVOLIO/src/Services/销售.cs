/*
 * Turns DataTable query results into typed lists for sales documents and runs the SQL used while
 * editing an order. Each Dt2… method walks every row and builds one model object per row. When a
 * row's conversion throws, the row is logged and left out, so one bad row never stops the whole
 * list. 查询商品 builds a product and order-line query and reads it back as 指定格式.销售详表, and 单据头 reads
 * an order header as 指定格式.销售表. 新建单据 creates an order and then loads its header, 商品下单 inserts,
 * updates or deletes one order line, and 单据合计 recomputes an order total from its lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DORVOLIO.Models;
using static DORVOLIO.Core.Data;

namespace DORVOLIO.Services
{
    public class 销售
    {
        /// <summary>
        /// 全名salesman
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static object Dt2销售表(DataTable dt)
        {
            // Returned typed as object, so the caller must cast it to List<Models.Order>.
            List<Models.Order> Orders = new List<Models.Order>();
            foreach (DataRow Rows in dt.Rows)
            {
                // Any failure (a non-numeric OrderID, a column missing from dt, an unparsable
                // number) throws inside the initializer before Add runs, so that row never enters
                // the list.
                try
                {
                    // A date that Core.Tools.IsDate rejects becomes 1900-1-1 instead of failing
                    // the row, and a DBNull total becomes 0; a non-empty value that does not parse
                    // as a number still throws.
                    Orders.Add(new Models.Order
                    {
                        OrderID = Convert.ToInt32(Rows["OrderID"].ToString()),
                        日期 = Core.Tools.IsDate(Rows["日期"].ToString()) ? Convert.ToDateTime(Rows["日期"].ToString()) : Convert.ToDateTime("1900-1-1"),
                        客户ID = Rows["客户ID"].ToString(),
                        客户名称 = Rows["客户名称"].ToString(),
                        电话 = Rows["电话"].ToString(),
                        地址 = Rows["地址"].ToString(),
                        税号 = Rows["税号"].ToString(),
                        消费合计 = Rows["消费合计"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["消费合计"].ToString()),
                        价格方式 = Rows["价格方式"].ToString(),
                        VIP卡号 = Rows["VIP卡号"].ToString(),
                        最后消费日期 = Core.Tools.IsDate(Rows["最后消费日期"].ToString()) ? Convert.ToDateTime(Rows["最后消费日期"].ToString()) : Convert.ToDateTime("1900-1-1"),
                        FacturaID = Rows["FacturaID"].ToString(),
                        AlbaranID = Rows["AlbaranID"].ToString(),
                        状态 = Rows["状态"].ToString(),
                        合计 = Rows["合计"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["合计"].ToString()),
                        已收 = Rows["已收"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["已收"].ToString()),
                        未收 = Rows["未收"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["未收"].ToString()),
                        备注 = Rows["备注"].ToString(),
                        开单机器 = Rows["开单机器"].ToString(),
                        销售员ID = Rows["销售员ID"].ToString(),
                        销售员 = Rows["销售员"].ToString(),
                        UKEY = Rows["UKEY"].ToString()
                    });
                }
                catch (Exception ex)
                {
                    // Logs the message and then the row's OrderID, so the row that was left out
                    // can be found.
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message + " OrderID : ");
                    DORVOLIO.调试.输出.Log(Rows["OrderID"].ToString());
                }
            }

            return Orders;
        }
        /// <summary>
        /// Reads only 合计, 已收 and 未收 from each row, with DBNull read as 0; for example, the row
        /// (150.5, DBNull, 150.5) gives 合计 150.5, 已收 0 and 未收 150.5.
        /// </summary>
        public static object Dt2销售表合计(DataTable dt)
        {
            List<OrderTotal> listitems = new List<OrderTotal>();
            foreach (DataRow Rows in dt.Rows)
            {
                try
                {
                    listitems.Add(new OrderTotal
                    {
                        合计 = Rows["合计"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["合计"].ToString()),
                        已收 = Rows["已收"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["已收"].ToString()),
                        未收 = Rows["未收"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["未收"].ToString())
                    });
                }
                catch (Exception ex)
                {
                     DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }

            return listitems;
        }
        /// <summary>
        /// Follows the same pattern as the totals reader, but 包数量 and 数量 are parsed as Single; a
        /// DBNull 数量 gives 0.
        /// </summary>
        public static object Dt2单据票脚(DataTable dt)
        {
            List<OrderFoots> listitems = new List<OrderFoots>();
            foreach (DataRow Rows in dt.Rows)
            {
                try
                {
                    listitems.Add(new OrderFoots
                    {
                        合计 = Rows["合计"] == DBNull.Value ? 0 : Convert.ToDouble(Rows["合计"].ToString()),
                        包数量 = Rows["包数量"] == DBNull.Value ? 0 : Convert.ToSingle(Rows["包数量"].ToString()),
                        数量 = Rows["数量"] == DBNull.Value ? 0 : Convert.ToSingle(Rows["数量"].ToString())
                    });
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }

            return listitems;
        }
        /// <summary>
        /// Unlike the readers above, this one checks no column for DBNull, so each row needs every
        /// listed column with a convertible value or it is skipped; the isnull and case wrappers in
        /// 查询商品 supply such values.
        /// </summary>
        public static object Dt2销售详表(DataTable dt)
        {
            List<OrderDetails> OrderDetails = new List<OrderDetails>();
            foreach (DataRow Rows in dt.Rows)
            {
                try
                {
                    // ID is the list count before this Add, so IDs count rows that converted: rows
                    // A, bad and C give IDs 0 and 1. 可编辑 must read as True or False, and Image is
                    // null unless the column holds a byte[].
                    OrderDetails.Add(new OrderDetails
                    {
                        ID = OrderDetails.Count,
                        OrderID = Convert.ToInt32(Rows["OrderID"].ToString()),
                        条码 = Rows["条码"].ToString(),
                        编号 = Rows["编号"].ToString(),
                        商品ID = Rows["ID"].ToString(),
                        商品 = Rows["商品"].ToString(),
                        价格 = Convert.ToDouble(Rows["价格"].ToString()),
                        价格1 =Convert.ToDouble(Rows["价格1"].ToString()),
                        价格2 = Convert.ToDouble(Rows["价格2"].ToString()),
                        价格3 = Convert.ToDouble(Rows["价格3"].ToString()),
                        价格4 = Convert.ToDouble(Rows["价格4"].ToString()),
                        价格5 = Convert.ToDouble(Rows["价格5"].ToString()),
                        折扣 = Convert.ToInt32(Rows["折扣"].ToString()),
                        Tax = Convert.ToDouble(Rows["Tax"].ToString()),
                        库存 = Convert.ToSingle(Rows["库存"].ToString()),
                        QuantityPerUnit = Convert.ToInt32(Rows["QuantityPerUnit"].ToString()),
                        QuantityPerUnit2nd = Convert.ToInt32(Rows["QuantityPerUnit2nd"].ToString()),
                        数量 = Convert.ToSingle(Rows["数量"].ToString()),
                        图片 = Rows["图片"].ToString(),
                        日期 = Core.Tools.IsDate(Rows["日期"].ToString()) ? Convert.ToDateTime(Rows["日期"].ToString()) : Convert.ToDateTime("1900-1-1"),
                        备注 = Rows["备注"].ToString(),
                        可编辑 = Convert.ToBoolean(Rows["可编辑"].ToString()),
                        CategoryID = Convert.ToInt32(Rows["CategoryID"].ToString()),
                        MarketingNO = Convert.ToInt32(Rows["MarketingNO"].ToString()),
                        Image = Rows["Image"] as byte[],

                    });
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }

            return OrderDetails;
        }



        /// <summary>
        /// 查询商品
        /// </summary>
        /// <param name="查询文字"></param>
        /// <param name="New_OrderID"></param>
        /// <param name="可编辑"></param>
        /// <param name="ImageSaveToDB">图像存储在数据库</param>
        /// <param name="附加条件"></param>
        /// <returns></returns>
        public static List<OrderDetails> 查询商品(string 查询文字, int New_OrderID, bool 可编辑, bool ImageSaveToDB = false, string 附加条件 = "", string 附加价格方式 = "")
        {
            // Collects the WHERE body; it stays empty when 查询文字 is "**" and no 附加条件 is given.
            string 查询查询字符串 = "";
            // Joins Products to this order's grouped lines; a LEFT OUTER JOIN keeps every product
            // that passes the filter, with 数量 0 for products not in the order.
            string LEFTJOIN = "LEFT OUTER JOIN";
            // Used three times in the picture expression: a value of NO gives an empty 图片;
            // otherwise prefix P and Picture 42 give P42.jpg.
            string PhotoServer = vb.Login.Session.PhotoServer;

            // "**" skips the keyword filter and keeps the LEFT OUTER JOIN.
            if (!查询文字.Equals("**"))
            {

                if (查询文字.Length > 0)
                {
                    调试.输出.Log("查询关键字 [" + 查询文字 + "]");
                    查询查询字符串 = vb.MsSQL.查询商品Where(查询文字, 0, false);
                }
                else
                {
                    // With an empty keyword and no extra condition, the RIGHT OUTER JOIN keeps
                    // every grouped line of order New_OrderID, so rows come from that order's
                    // lines.
                    if ((附加条件.Length == 0) && (查询文字.Length == 0))
                    {
                        LEFTJOIN = "RIGHT OUTER JOIN";//如果查询为空，那么显示所有产品
                    }
                }
            }


            // 附加条件 is appended as-is after any keyword condition.
            查询查询字符串 += 附加条件;
            // Drops a leading "and" when no keyword condition comes before it: " and x=1" becomes
            // " x=1", and the next line makes it "where  x=1".
            if (查询查询字符串.StartsWith(" and", StringComparison.OrdinalIgnoreCase)) 查询查询字符串 = 查询查询字符串.Remove(1, 4);
            if (查询查询字符串.Length > 0) 查询查询字符串 = "where " + 查询查询字符串;
            // {0} puts "True" or "False" into 可编辑 for Dt2销售详表 to parse. {2} is appended to
            // UnitPrice, so "3" selects Products.UnitPrice3. {6} is "" when ImageSaveToDB is set,
            // which returns the Image column, and otherwise "null as " gives a null Image. Name,
            // price, discount and tax come from the order line when one exists and from Products
            // otherwise. Lines are grouped by product, price, name, discount and tax, so one
            // product at two prices gives two rows. Rows are ordered by barcode length and then by
            // barcode.
            return (List<OrderDetails>)数据连接.查询(string.Format(@"
SELECT
'{0}' as 可编辑,
{1} as OrderID,
case when Products.BarCode is null then '' else Products.BarCode end AS 条码, 
case when Products.UserCode is null then '' else Products.UserCode end as 编号,
isnull(derivedtbl_1.ProductName,Products.ProductName) AS 商品, 
isnull(derivedtbl_1.UnitPrice,isnull(Products.UnitPrice{2},0)) as 价格,
isnull(Products.UnitPrice,0) as 价格1,
isnull(Products.UnitPrice2,0) as 价格2,
isnull(Products.UnitPrice3,0) as 价格3,
isnull(Products.UnitPrice4,0) as 价格4,
isnull(Products.UnitPrice5,0) as 价格5,
isnull(derivedtbl_1.Discount,isnull(Products.Discount,0)) as 折扣,
isnull(Products.UnitsInStock,0) AS 库存,
isnull(derivedtbl_1.Tax,isnull(Products.Tax,0)) as Tax,
isnull(Products.QuantityPerUnit,1) as QuantityPerUnit,
isnull(Products.QuantityPerUnit2nd,1) as QuantityPerUnit2nd,
CONVERT(varchar(10), CONVERT(DateTime,CASE WHEN ProductName3 IS NULL THEN '1900-1-1' ELSE ProductName3 END), 23) AS 日期, 
case when cast(Products.Picture as nvarchar(max)) is null then '' else case when '{3}' = 'NO' or '{4}' is null then '' else '{5}' + cast(Products.Picture as nvarchar(max)) + '.jpg' end end AS 图片, 
Products.ProductID AS ID, 
case when derivedtbl_1.Quantity is null then 0 else derivedtbl_1.Quantity end as 数量, 
'' as 备注,
isnull(Products.CategoryID,0) as CategoryID,
isnull(Products.MarketingNO,0) as MarketingNO,
{6}Image

FROM    Products {7}
                    (SELECT   ProductID, SUM(Quantity) AS Quantity,UnitPrice,ProductName,Discount,Tax
                     FROM      [Order Details]
                     WHERE   (OrderID = {8})
                     GROUP BY ProductID,UnitPrice,ProductName,Discount,Tax) AS derivedtbl_1 ON Products.ProductID = derivedtbl_1.ProductID 
{9} 
ORDER BY DATALENGTH(Products.BarCode),Products.BarCode", 可编辑.ToString(), New_OrderID, 附加价格方式, PhotoServer, PhotoServer, PhotoServer, ImageSaveToDB ? "" : "null as ", LEFTJOIN, New_OrderID, 查询查询字符串), 指定格式.销售详表);
        }


        /// <summary>
        /// Logs the new-document click, creates an order through vb.OrdersOld.NewOrder and loads
        /// that order's header by the returned ID.
        /// </summary>
        public static Order 新建单据()
        {

            vb.OrdersOld.Set_log_sale(0, "   {Button新建单据.Click}", 9999, "", "");
            int New_OrderID;
            New_OrderID = vb.OrdersOld.NewOrder("", "新开单", "", "");
            return 单据头(New_OrderID);

        }
        public static Models.Order 单据头(int New_OrderID)
        {
            vb.MsSQL.SQL_quiry1(string.Format(@" Select  JSON_VALUE(fjson, '$.UKEY') as 参考号   FROM [Orders] 
            WHERE JSON_VALUE(fjson, '$.SupplierID')= {0}
            and([Status] like '锁定中%' or([Status] = N'服务中' and JSON_VALUE(fjson, '$.STEP') like '%【生成网络订单】')
             and JSON_VALUE(fjson, '$.UKEY') is not null ) and OrderID = {1}", vb.Login.Session.SupplierID, New_OrderID), false, false);

            // Appends an OrderID filter to 报表.Q单据列表 and reads the result as 指定格式.销售表; Order[0]
            // throws when the list comes back empty.
            var Order = (List<Order>)数据连接.查询(string.Format("{0} WHERE   (Orders.OrderID = {1}) ",
            报表.Q单据列表,
            New_OrderID), 指定格式.销售表);

            return Order[0];

        }


        /// <summary>
        /// Sets one order line, keyed by order, barcode and unit price, to SQL_Quantity; a null
        /// barcode is matched as "".
        /// </summary>
        public static string 商品下单(string SQL_OrderID, int SQL_Quantity, string SQL_BarCode, double SQL_UnitPrice, string SQL_Discount = "")
        {
            string Qry;
            Qry = DORVOLIO.vb.MsSQL.SQL参数("Select  sum(Quantity) As QuantityTotal  FROM [Order Details] where OrderID=@p0 And  BarCode = @p1 and UnitPrice=@p2", SQL_OrderID, SQL_BarCode ?? "", SQL_UnitPrice);//比较消费 变动价格
            // A line counts as existing when the query returns non-empty text. Because price is
            // part of the key, the same barcode at a new price goes to the insert branch and
            // leaves the old line alone.
            if (Qry.Length > 0)
            {
                //更新和删除
                if (SQL_Quantity == 0)
                {
                    // Quantity 0 removes every row with this key.
                    DORVOLIO.vb.MsSQL.SQL参数("delete from [Order Details] where OrderID=@p0 and BarCode=@p1 and UnitPrice=@p2", SQL_OrderID, SQL_BarCode ?? "", SQL_UnitPrice);

                }
                else
                {
                    // Sets Quantity on every matching row, and sets Discount too only when
                    // SQL_Discount is non-empty. It then deletes all but the highest ID, so rows 7
                    // and 9 collapse into row 9 with the new quantity.
                    DORVOLIO.vb.MsSQL.SQL参数(@"UPDATE [Order Details] SET Quantity=@p3 " + (SQL_Discount.Equals("") ? "" : ",Discount=@p4") + @" WHERE BarCode=@p1 and OrderID=@p0 and UnitPrice=@p2;delete  from [Order Details] where ID not in ( 
                        select max(ID) from[Order Details] where OrderID = @p0 And BarCode = @p1 and UnitPrice = @p2
                        ) and OrderID = @p0 And BarCode = @p1 and UnitPrice = @p2", SQL_OrderID, SQL_BarCode ?? "", SQL_UnitPrice, SQL_Quantity, SQL_Discount);

                }
            }
            else
            {//变动价格 和 插入
                // No row has this order, barcode and price, so SaveDetailsII receives all the
                // inputs, with SQL_BarCode passed unchanged.
                DORVOLIO.vb.OrdersOld.SaveDetailsII(SQL_OrderID, SQL_BarCode, SQL_Quantity, SQL_UnitPrice, SQL_Discount);

            }
            // Returns an empty string on every path.
            return "";
        }

        public static Models.Order 单据合计(string SQL_OrderID, Models.Order OrderInfo)
        {

            string SQL = vb.MsSQL.SQL参数(@"SELECT   sum(UnitPrice * Quantity * (100 - Discount) / 100)  FROM [Order Details] where OrderID= @p0", SQL_OrderID);
            // Any result that IsNumeric rejects sets 合计 to 0 instead of reaching Double.Parse.
            if (Core.Tools.IsNumeric(SQL, false))
            {
                OrderInfo.合计 = Double.Parse(SQL);
            }
            else
            {
                OrderInfo.合计 = 0;
            }

            return OrderInfo;

        }

    }
}
