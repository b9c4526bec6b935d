/*
 * Contract for the point-of-sale backend: connection setup, raw SQL, login, product and client
 * lookup and saving, sales and purchase orders, categories, reports and printing. Most members
 * return tasks, so callers can await database work; a few, such as creating a sales order or
 * reading the category table, are synchronous. sqlserverPos implements it by forwarding to static
 * SQL Server helpers.
 */
using DORVOLIO.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace csApp.Services
{
    public interface IPos
    {
        string GetConnectionString();
        string SetConnectionString(string connectionString);


        Task<string> 初始化Async(string ConnectionString);

        /// <summary>
        /// no_msg and debugMode are passed straight to the query helper, and the result comes back
        /// as a string.
        /// </summary>
        string SQL_quiry1(string Sql_str, bool no_msg = false, bool debugMode = false);

        Task<string> SQL_quiry1A(string Sql_str, bool no_msg = false, bool debugMode = false);

        void Log_sale(int OrderID, string Remark);

        /// <summary>
        /// In sqlserverPos a call also fills the shared 全局变量 permissions and writes a login log
        /// entry.
        /// </summary>
        Task<bool> 用户登录(string Username, string Password, string con);

        Task<List<Products>> 商品查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "");

        Task<string> 商品添加或更新Async(Products 商品);

        Task<List<ProductsImage>> 获取商品图片Async(int ID = 0, bool ImageSaveToDB = false, string savefilepath = null);

        Task<List<Clients>> 客户查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "");

        /// <summary>
        /// Same client query as 客户查询Async, but matched by ID instead of by search text.
        /// </summary>
        Task<List<Clients>> 客户资料按ID查询Async(string ID, bool ImageSaveToDB = false, string 附加条件 = "");

        Task<string> 客户添加或更新Async(Clients 客户);

        Order 销售新建单据();

        Order 销售单据头(int OrderID);

        Task<List<OrderDetails>> 销售商品查询Async(string 查询文字, int New_OrderID, bool 可编辑, bool ImageSaveToDB, string 附加条件 = "");

        Task<string> 销售商品下单Async(string SQL_OrderID, int SQL_Quantity, string SQL_BarCode, double SQL_UnitPrice, string SQL_Discount = "");

        /// <summary>
        /// The defaults record a cash payment with the label "Dinero.".
        /// </summary>
        Task<string> 销售单据结账(int SQL_OrderID, bool isCheckout = true, string 收款方式 = "Cash", string 收款方式说明 = "Dinero.");

        void 销售ReplaceRemark(string New_OrderID, string Remark);

        Task<Order> 销售单据合计(string SQL_OrderID, Order OrderInfo);

        Task<int> 进货新建单号(string OrderOnlineTxt = "", int SupplierID = 1, string Remark = "", string IP = "");

        Task 进货单下单(string New_PurcharseID, string SQL_BarCode, int SQL_Quantity, int SQL_Bultos = 0, int SQL_Bultos2nd = 0);
        Task<string> 进货单据结账(int SQL_OrderID, bool isCheckout = true);

        List<Categories> Get类别表();

        /// <summary>
        /// Projection of Get类别表, giving the category IDs only.
        /// </summary>
        IEnumerable<int> Get类别IDlist();

        /// <summary>
        /// Projection of Get类别表, giving the category names only.
        /// </summary>
        IEnumerable<string> Get类别list();

        Task<List<Categories>> 类别查询Async();

        Task<string> 用户更新Async(System.IO.Stream Image, int? EmployeeID);

        Task<List<Order>> 日报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "");

        Task<List<ReportsMounth>> 月报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "");

        Task<List<ReportsMounth>> 年报表Async(DateTime Date1, DateTime Date2);

        Task<List<OrderTotal>> 日报表合计Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "");

        Task<List<OrderFoots>> 单据票脚Async(int New_OrderID);

        /// <summary>
        /// The default groups sales by product name and barcode; another GROUP BY clause changes
        /// what each ranking row covers.
        /// </summary>
        Task<List<Order>> 销售排行Async(DateTime Date1, DateTime Date2, string Group条件 = "GROUP BY Products.ProductName, Products.BarCode");

        Task<bool> PrintAsync(string prntype, string New_OrderID = "", string InvoiceInfo = "");

        Task<bool> PrintA4Async(int New_OrderID, string mode = "print");
    }
}
