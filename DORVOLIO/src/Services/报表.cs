/*
 * Produces sales reports from Orders, Order Details, Customers and Config by joining base SQL
 * fragments with caller conditions and passing the text to 数据连接.查询 with a 指定格式 value. Most report
 * methods build the same date filter, from the start of Date1 to 23:59:59 on Date2, and then
 * append an optional condition and a grouping or ordering tail. The Dt2 converters turn result
 * rows into report models, logging and skipping any row that fails conversion. The list and total
 * queries share the same joins, so one caller condition fits both.
 */
using DORVOLIO.Core;
using System;
using System.Collections.Generic;
using System.Data;

namespace DORVOLIO.Services
{
    public class 报表
    {
        /// <summary>
        /// Left joins keep orders that have no matching employee or customer. 未收 is SubTotal minus
        /// Receivd, so 100 billed with 60 received gives 40. 销售员 reads like "[3]" followed by the
        /// Config user name. The text ends after the joins, so callers append WHERE themselves.
        /// </summary>
        internal static string Q单据列表 = @"
SELECT 
Orders.OrderID, 
Orders.OrderDate as 日期, 
Orders.CustomerID AS 客户ID, 
ISNULL(Customers.CompanyName, '') AS 客户名称,
ISNULL(Customers.Phone, '') AS 电话, 
ISNULL(Customers.Address, '') AS 地址, 
ISNULL(Customers.TaxNumber, '') AS 税号, 
ISNULL(Customers.ConsumerOnOrder, 0) AS 消费合计, 
case when Customers.PriceType is null or Customers.PriceType=0 then 1 else Customers.PriceType end AS 价格方式, 
ISNULL(Customers.VIPID, '') AS VIP卡号, 
CASE WHEN isdate(LastPurchaseDate) = 1 THEN LastPurchaseDate ELSE '1900-1-1' END AS 最后消费日期, 
Orders.AlbaranID, 
Orders.FacturaID, 
Orders.Status as 状态, 
Orders.SubTotal as 合计, 
Orders.Receivd as 已收, 
Orders.SubTotal - Orders.Receivd AS 未收, 
Orders.Remark as 备注, 
Orders.ShipAddress as 开单机器,  
Orders.EmployeeID as 销售员ID, 
'[' + CAST(Orders.EmployeeID AS varchar(MAX)) + ']' + Config.UserID AS 销售员,
JSON_VALUE(Orders.fjson, '$.UKEY') as UKEY 
FROM    Orders LEFT OUTER JOIN
            Config ON Orders.EmployeeID = Config.EmployeeID LEFT OUTER JOIN
            Customers ON Orders.CustomerID = Customers.CustomerID
";

        /// <summary>
        /// Uses the same joins as Q单据列表 so that a condition on Customers or Config columns works
        /// here too. isnull turns an empty range into totals of 0.
        /// </summary>
        private static string Q单据列表合计 = @"
SELECT 
isnull(sum(Orders.SubTotal),0) as 合计, 
isnull(sum(Orders.Receivd),0) as 已收, 
isnull(sum(Orders.SubTotal - Orders.Receivd),0) AS 未收
FROM     Orders LEFT OUTER JOIN
            Config ON Orders.EmployeeID = Config.EmployeeID LEFT OUTER JOIN
            Customers ON Orders.CustomerID = Customers.CustomerID
";
       
        /// <summary>
        /// Each line counts UnitPrice*Quantity*(100-Discount)/100: 10 × 3 at Discount 20 gives 24.
        /// 包数量 sums Quantity/QuantityPerUnit line by line. Callers append the WHERE on OrderID.
        /// </summary>
        private static string Q单据票脚合计 = @"
SELECT 
isnull(sum(UnitPrice*Quantity*(100-Discount)/100),0) as 合计, 
isnull(sum(Quantity),0) as 数量, 
isnull(sum(Quantity/QuantityPerUnit),0) AS 包数量
FROM      [Order Details] 
";
       
        /// <summary>
        /// Holds plain placeholders {datestr} and {Group条件}, which 销售排行 fills with string Replace.
        /// Only orders with status 已结账 are counted. The left join keeps lines whose product row is
        /// missing, and results are ranked by total quantity, highest first.
        /// </summary>
        private static string Q销售排行表 = @"SELECT  Products.BarCode as 条码 ,Products.ProductName as 商品, cast(SUM([Order Details].Quantity) as int) AS 销售量 , SUM([Order Details].UnitPrice * [Order Details].Quantity * (100 - [Order Details].Discount) / 100) AS 金额
            FROM Orders INNER JOIN 
                     [Order Details] ON Orders.OrderID = [Order Details].OrderID LEFT OUTER JOIN
                     Products ON[Order Details].ProductID = Products.ProductID 
            WHERE(Orders.OrderDate {datestr}) AND(Orders.Status = '已结账') 
            {Group条件} 
            Order By SUM([Order Details].Quantity) desc";

        /// <summary>
        /// Reads 客户名称, 电话, 金额 and 日期; an invalid date becomes 1900-1-1 rather than a skipped row.
        /// </summary>
        public static object Dt2日报表(System.Data.DataTable dt)
        {

            List<Models.ReportsDay> listitems = new List<Models.ReportsDay>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var ReportsDay = new Models.ReportsDay
                    {

                        客户名称 = R["客户名称"].ToString(),
                        电话 = R["电话"].ToString(),
                        金额 = Convert.ToDouble(R["金额"].ToString()),
                        日期 = (DORVOLIO.Core.Tools.IsDate(R["日期"].ToString()) ? Convert.ToDateTime(R["日期"].ToString()) : Convert.ToDateTime("1900-1-1")),

                    };
                    listitems.Add(ReportsDay);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        /// <summary>
        /// Style 121 cut to 10 characters gives a yyyy-mm-dd key. With the default grouping of 月报表,
        /// this produces one row per day with payment-type totals.
        /// </summary>
        private static string Q月报表 = @"SELECT 
CONVERT(VARCHAR(10), OrderDate, 121)  as 日期, 
sum(SubTotal) as 营业额, 
sum(Receivd) as 已收, 
sum(SubTotal - Receivd) AS 未收,
sum(Cash) as 现金, 
sum(VISA) as VISA, 
sum(PayOthers) as 其他, 
sum(Bank) as 汇款  
FROM Orders  
";

        /// <summary>
        /// 日期 stays text because it is the grouping key, either a day or 年报表's year-month label.
        /// </summary>
        public static object Dt2月报表(System.Data.DataTable dt)
        {

            List<Models.ReportsMounthApp> listitems = new List<Models.ReportsMounthApp>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var ReportsMounthApp = new Models.ReportsMounthApp
                    {
                        营业额 = Convert.ToDouble(R["营业额"].ToString()),
                        已收 = Convert.ToDouble(R["已收"].ToString()),
                        未收 = Convert.ToDouble(R["未收"].ToString()),
                        现金 = Convert.ToDouble(R["现金"].ToString()),
                        VISA = Convert.ToDouble(R["VISA"].ToString()),
                        其他 = Convert.ToDouble(R["其他"].ToString()),
                        汇款 = Convert.ToDouble(R["汇款"].ToString()),
                        日期 =R["日期"].ToString(),

                    };
                    listitems.Add(ReportsMounthApp);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        /// <summary>
        /// Reads only quantity, name and amount; the 条码 column that Q销售排行表 selects is not copied.
        /// </summary>
        public static object Dt2销售排行(System.Data.DataTable dt)
        {

            List<Models.ReportTopSale> listitems = new List<Models.ReportTopSale>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var ReportTopSale = new Models.ReportTopSale
                    {
                        销售量 = Convert.ToDouble(R["销售量"].ToString()),
                        商品 = R["商品"].ToString(),
                        金额 = Convert.ToDouble(R["金额"].ToString()),
                    };
                    listitems.Add(ReportTopSale);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }
        public static object Dt2代金券(System.Data.DataTable dt)
        {

            List<Models.Reports代金券> listitems = new List<Models.Reports代金券>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var Reports代金券 = new Models.Reports代金券
                    {
                        金额 = Convert.ToDouble(R["金额"].ToString()),
                        日期 = (DORVOLIO.Core.Tools.IsDate(R["日期"].ToString()) ? Convert.ToDateTime(R["日期"].ToString()) : Convert.ToDateTime("1900-1-1")),

                    };
                    listitems.Add(Reports代金券);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }
        /// <summary>
        /// 查询条件 follows the date condition directly, so it must begin with AND or OR. Group条件 comes
        /// last and can carry GROUP BY or ORDER BY.
        /// </summary>
        public static List<Models.Order> 日报表(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            string datestr = "BETWEEN '" + Tools.ConvDate(Date1) + " 0:0:0' AND '" + Tools.ConvDate(Date2) + " 23:59:59'";
            string whereq = "WHERE (Orders.OrderDate " + datestr + ") ";

            if (查询条件.Length > 0)
            {
                whereq = whereq + " " + 查询条件 + " ";
            }

            return (List<Models.Order>)DORVOLIO.vb.MsSQL.数据连接.查询(
                Q单据列表+
               @" "+whereq+" "+
               Group条件, DORVOLIO.Core.Data.指定格式.销售表);
        }
        /// <summary>
        /// By default this groups and orders by the yyyy-mm-dd day text, giving one row per day in
        /// date order.
        /// </summary>
        public static List<Models.ReportsMounthApp> 月报表(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = " group by CONVERT(VARCHAR(10), OrderDate, 121) Order by CONVERT(VARCHAR(10), OrderDate, 121) ")
        {
            string datestr = "BETWEEN '" + Tools.ConvDate(Date1) + " 0:0:0' AND '" + Tools.ConvDate(Date2) + " 23:59:59'";
            string whereq = "WHERE (Orders.OrderDate " + datestr + ") ";

            if (查询条件.Length > 0)
            {
                whereq = whereq + " " + 查询条件 + " ";
            }

            return (List<Models.ReportsMounthApp>)DORVOLIO.vb.MsSQL.数据连接.查询(
                Q月报表 +
               @" "+ whereq + " " +
               Group条件, DORVOLIO.Core.Data.指定格式.月报表);
        }
        /// <summary>
        /// The label joins year and month without zero padding, so month 3 appears as "-3".
        /// Ordering uses the numeric parts, which keeps month 9 ahead of month 10.
        /// </summary>
        public static List<Models.ReportsMounthApp> 年报表(DateTime Date1, DateTime Date2)
        {
            string datestr = "BETWEEN '" + Tools.ConvDate(Date1) + " 0:0:0' AND '" + Tools.ConvDate(Date2) + " 23:59:59'";
            string whereq = "WHERE (Orders.OrderDate " + datestr + ") ";

            return (List<Models.ReportsMounthApp>)DORVOLIO.vb.MsSQL.数据连接.查询(@"SELECT   CONVERT(varchar(100),DATEPART(yyyy, OrderDate)) + '-'+  CONVERT(varchar(100),DATEPART(m, OrderDate))  as 日期,  sum(SubTotal) as 营业额,  sum(Receivd) as 已收,  sum(SubTotal - Receivd) AS 未收, sum(Cash) as 现金,  sum(VISA) as VISA,  sum(PayOthers) as 其他,  sum(Bank) as 汇款   FROM Orders  " + whereq + " group by DATEPART(yyyy, OrderDate),DATEPART(m, OrderDate) Order by DATEPART(yyyy, OrderDate),DATEPART(m, OrderDate)", DORVOLIO.Core.Data.指定格式.月报表, "debug");
        }
        /// <summary>
        /// Takes the same date range and condition as 日报表, so its totals cover the same orders as
        /// the list.
        /// </summary>
        public static List<Models.OrderTotal> 日报表合计(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            string datestr = "BETWEEN '" + Tools.ConvDate(Date1) + " 0:0:0' AND '" + Tools.ConvDate(Date2) + " 23:59:59'";
            string whereq = "WHERE (Orders.OrderDate " + datestr + ") ";

            if (查询条件.Length > 0)
            {
                whereq = whereq + " " + 查询条件 + " ";
            }

            return (List<Models.OrderTotal>)DORVOLIO.vb.MsSQL.数据连接.查询(
                Q单据列表合计 +
               @" " + whereq + " " +
               Group条件, DORVOLIO.Core.Data.指定格式.销售表合计);
        }
        /// <summary>
        /// Gives the amount, quantity and pack totals for the lines of one order.
        /// </summary>
        public static List<Models.OrderFoots> 单据票脚(int New_OrderID)
        {
            return (List<Models.OrderFoots>)DORVOLIO.vb.MsSQL.数据连接.查询(
                Q单据票脚合计+
                $" Where (OrderID = {New_OrderID})"
               , DORVOLIO.Core.Data.指定格式.单据票脚);
        }
        /// <summary>
        /// The default grouping makes one ranking row per product name and barcode pair.
        /// </summary>
        public static List<Models.ReportTopSale> 销售排行(DateTime Date1, DateTime Date2, string Group条件 = "GROUP BY Products.ProductName, Products.BarCode")
        {
            string datestr = "BETWEEN '" + Tools.ConvDate(Date1) + " 0:0:0' AND '" + Tools.ConvDate(Date2) + " 23:59:59'";

            return (List<Models.ReportTopSale>)DORVOLIO.vb.MsSQL.数据连接.查询(
                Q销售排行表.Replace("{datestr}", datestr).Replace("{Group条件}", Group条件),
               DORVOLIO.Core.Data.指定格式.销售排行);
        }
    }
}
