/*
 * Implements the POS service over SQL Server by forwarding each call to static helpers such as
 * MsSQL, OrdersOld, PurchaseOld and the product, client, sales and report classes. Async members
 * wrap the synchronous helpers in Task.Run so the blocking database work runs on a thread-pool
 * thread; the few synchronous members block their caller. SetConnectionString writes the shared
 * connection string into two static places. The class is registered with the Xamarin.Forms
 * dependency service.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.vb;
using csApp;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(sqlserverPos))]
namespace DORVOLIO.Services
{
    class sqlserverPos : IPos
    {
        #region ado.net
        public string GetConnectionString()
        {
            return MsSQL.ConnectionString;
        }
        /// <summary>
        /// Writes both static copies so code reading either one sees the same string, then returns
        /// the value now held in MsSQL.
        /// </summary>
        public string SetConnectionString(string connectionString)
        {
            数据连接.con = connectionString;
            MsSQL.ConnectionString = connectionString;
            return MsSQL.ConnectionString;
        }
        public async Task<string> 初始化Async(string ConnectionString)
        {
            return await Task.Run(() => MsSQL.初始化(ConnectionString, true));
        }

        #endregion

        #region 基础类 登录与定制


        public string SQL_quiry1(string Sql_str, bool no_msg = false, bool debugMode = false)
        {
            return MsSQL.SQL_quiry1(Sql_str, no_msg, debugMode);
        }
        /// <summary>
        /// Same as SQL_quiry1 but run on the thread pool; an exception from the helper surfaces
        /// when the task is awaited.
        /// </summary>
        public async Task<string> SQL_quiry1A(string Sql_str, bool no_msg = false, bool debugMode = false)
        {
            return await Task.Run(()=> MsSQL.SQL_quiry1(Sql_str, no_msg, debugMode));
        }

        public void Log_sale(int OrderID, string Remark)
        {
            OrdersOld.Set_log_sale(OrderID, Remark, 9999, "", "");
        }

        /// <summary>
        /// Runs the credential check on the thread pool. It then copies each permission and
        /// employee field from the static AuthoritysOld into the shared GlobalValue's 用户权限, plus
        /// Login.ErrMsg as 登录信息. The copying happens after the check returns, whatever its result.
        /// </summary>
        public async Task<bool> 用户登录(string Username, string Password, string con)
        {
            var 公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
            var 用户权限 = 公共.用户权限;
            用户权限.已登录 = await Task.Run(() => Login.ChkLoginOneUser(Username, Password, con));

            用户权限.Config = AuthoritysOld.Config;


            用户权限.ReportDay = AuthoritysOld.ReportDay;
            用户权限.ReportMonth = AuthoritysOld.ReportMonth;
            用户权限.ReportHide = AuthoritysOld.ReportHide;
            用户权限.OrderList = AuthoritysOld.OrderList;
            用户权限.DelDB = AuthoritysOld.DelDB;
            用户权限.Sale_Product_Customer = AuthoritysOld.Sale_Product_Customer;
            用户权限.Purchase_PricePurchase = AuthoritysOld.Purchase_PricePurchase;

            用户权限.CustomerPay = AuthoritysOld.CustomerPay;
            用户权限.Vouchers = AuthoritysOld.Vouchers;
            用户权限.GodMode = AuthoritysOld.GodMode;

            用户权限.EmployeeID = AuthoritysOld.EmployeeID;
            用户权限.EmployeName = AuthoritysOld.EmployeName;
            用户权限.Email = AuthoritysOld.Email;
            用户权限.UidPublic = AuthoritysOld.UidPublic;

            用户权限.PhotoServer = AuthoritysOld.PhotoServer;
            用户权限.Language = AuthoritysOld.Language;
            用户权限.ProductionRecord = AuthoritysOld.ProductionRecord;
            用户权限.FeePaymentRecord = AuthoritysOld.FeePaymentRecord;
            用户权限.SalesRecord = AuthoritysOld.SalesRecord;
            用户权限.登录信息 = Login.ErrMsg;

            // The attempt is logged whether or not the login succeeded. The entry records the
            // runtime platform, the device identifier and the app UUID, with order ID 0.
            Log_sale(0, "APP登录 [" + Device.RuntimePlatform + "-" + 公共.Identifier + "] " + 公共.appSetting.UUID);
            return 用户权限.已登录;
        }

        #endregion

        #region 商品

        public async Task<List<Products>> 商品查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            return await Task.Run(()=> 商品.查询(查询文字, ImageSaveToDB, 附加条件));
        }

        public async Task<string> 商品添加或更新Async(Products 商品)
        {
            return await Task.Run(() => Services.商品.添加或更新(商品));
        }

        public async Task<List<ProductsImage>> 获取商品图片Async(int ID = 0, bool ImageSaveToDB = false, string savefilepath = null)
        {
            return await Task.Run(() => 商品.获取商品图片(ID, ImageSaveToDB, savefilepath));
        }

        #endregion

        #region 客户

        public async Task<List<Clients>> 客户查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            // Text search and ID lookup share 客户.查询: this search passes an empty ID, while
            // 客户资料按ID查询Async passes an empty search text.
            return await Task.Run(()=> 客户.查询(查询文字, "", ImageSaveToDB, 附加条件));
        }

        public async Task<List<Clients>> 客户资料按ID查询Async(string ID, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            return await Task.Run(()=> 客户.查询("", ID, ImageSaveToDB, 附加条件));
        }


        public async Task<string> 客户添加或更新Async(Clients 客户)
        {
            return await Task.Run(() => Services.客户.添加或更新(客户));
        }

        #endregion

        #region 销售

        /// <summary>
        /// Runs synchronously on the caller's thread, as does 销售单据头.
        /// </summary>
        public DORVOLIO.Models.Order 销售新建单据()
        {
            return 销售.新建单据();
        }

        public Order 销售单据头(int OrderID)
        {
            return 销售.单据头(OrderID);
        }

        public async Task<List<OrderDetails>> 销售商品查询Async(string 查询文字, int New_OrderID, bool 可编辑, bool ImageSaveToDB, string 附加条件 = "", string 附加价格方式 = "")
        {
            return await Task.Run(()=> 销售.查询商品(查询文字, New_OrderID, 可编辑, ImageSaveToDB, 附加条件, 附加价格方式));
        }

        public async Task<string> 销售商品下单Async(string SQL_OrderID, int SQL_Quantity, string SQL_BarCode, double SQL_UnitPrice, string SQL_Discount = "")
        {
            return await Task.Run(()=> 销售.商品下单(SQL_OrderID, SQL_Quantity, SQL_BarCode, SQL_UnitPrice, SQL_Discount));
        }


        /// <summary>
        /// Forwards isCheckout, the payment method and its description to OrdersOld.FinOrders,
        /// along with fixed values for its other arguments.
        /// </summary>
        public async Task<string> 销售单据结账(int SQL_OrderID, bool isCheckout = true, string 收款方式 = "Cash", string 收款方式说明 = "Dinero.")
        {
            return await Task.Run(()=> OrdersOld.FinOrders(SQL_OrderID, isCheckout, true, 收款方式, 收款方式说明, 2, "", false));
        }
        public void 销售ReplaceRemark(string New_OrderID, string Remark)
        {
            OrdersOld.ReplaceRemark(New_OrderID, Remark, "", "");
        }

        /// <summary>
        /// Passes the existing order info to 销售.单据合计 on the thread pool and returns the Order it
        /// produces.
        /// </summary>
        public async Task<Models.Order> 销售单据合计(string SQL_OrderID, Order OrderInfo)
        {
            return await Task.Run(() => 销售.单据合计(SQL_OrderID, OrderInfo));
        }
        #endregion

        #region 进货入库
        /// <summary>
        /// Returns the new purchase ID from PurchaseOld.NewPucharse; SupplierID defaults to 1 when
        /// not given.
        /// </summary>
        public async Task<int> 进货新建单号(string OrderOnlineTxt = "", int SupplierID = 1, string Remark = "", string IP = "")
        {
            return await Task.Run(()=> PurchaseOld.NewPucharse(OrderOnlineTxt, SupplierID, Remark, IP));
        }

        public async Task 进货单下单(string New_PurcharseID, string SQL_BarCode, int SQL_Quantity, int SQL_Bultos = 0, int SQL_Bultos2nd = 0)
        {
            await Task.Run(() => PurchaseOld.SavePucharseDetails(New_PurcharseID, SQL_BarCode, SQL_Quantity, SQL_Bultos, SQL_Bultos2nd));
        }

        public async Task<string> 进货单据结账(int SQL_OrderID, bool isCheckout = true)
        {
            return await Task.Run(()=> PurchaseOld.FinPurchase(SQL_OrderID, 0));
        }
        #endregion

        #region 类别
        public List<Categories> Get类别表()
        {
            return 其他.类别查询();
        }
        /// <summary>
        /// Each call runs the category query again through Get类别表. The Select is deferred over the
        /// returned list, so enumerating the result more than once does not query again.
        /// </summary>
        public IEnumerable<int> Get类别IDlist()
        {
            return Get类别表().Select(myrow => myrow.ID);
        }
        public IEnumerable<string> Get类别list()
        {
            return Get类别表().Select(myrow => myrow.类别);
        }
        /// <summary>
        /// Async form of Get类别表, running the same query on the thread pool.
        /// </summary>
        public async Task<List<Categories>> 类别查询Async()
        {
            return await Task.Run(()=>其他.类别查询());
        }
        #endregion


        #region 用户
        public async Task<string> 用户更新Async(Stream Image, int? EmployeeID)
        {
            return await Task.Run(()=>用户.更新(Image, EmployeeID));
        }
        #endregion 用户

        #region 报表
        /// <summary>
        /// The report methods pass the dates and SQL fragment arguments straight to 报表 on the
        /// thread pool.
        /// </summary>
        public async Task<List<Order>> 日报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(()=>报表.日报表(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<ReportsMounthApp>> 月报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(()=>报表.月报表(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<ReportsMounthApp>> 年报表Async(DateTime Date1, DateTime Date2)
        {
            return await Task.Run(()=>报表.年报表(Date1, Date2));
        }

        public async Task<List<OrderTotal>> 日报表合计Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(()=>报表.日报表合计(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<OrderFoots>> 单据票脚Async(int New_OrderID)
        {
            return await Task.Run(()=>报表.单据票脚(New_OrderID));
        }

        public async Task<List<ReportTopSale>> 销售排行Async(DateTime Date1, DateTime Date2, string Group条件 = "GROUP BY Products.ProductName, Products.BarCode")
        {
            return await Task.Run(()=>报表.销售排行(Date1, Date2, Group条件));
        }
        #endregion 报表


        public async Task<bool> PrintAsync(string prntype, string New_OrderID = "", string InvoiceInfo = "")
        {
            // Returns true once PrintTicket.print returns; an exception from it faults the task
            // instead.
            return await Task.Run(()=> 
            {
                PrintTicket.print(prntype, New_OrderID, InvoiceInfo);
                return true;
            });
        }

        public async Task<bool> PrintA4Async(int New_OrderID,string mode="print")
        {
            return await Task.Run(() =>
            {
                // Logs the request against the order, then queues it as a TaskList row whose text
                // is mode=ID. For example, mode "print" and ID 42 give 'print=42'.
                OrdersOld.Set_log_sale(New_OrderID, "web 打印单据 " + mode, 0, "", "");
                // Single quotes are doubled so a quote in mode stays inside the SQL literal. The
                // insert's result is not checked, and true is returned regardless.
                MsSQL.SQL_quiry1("INSERT INTO  TaskList (Task) VALUES('" + $"{mode}={New_OrderID}".Replace("'", "''") + "')");
                return true;
            });
        }
    }
}
