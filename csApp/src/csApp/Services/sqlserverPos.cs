/*
 * Implements IPos for SQL Server by forwarding each call to static helpers such as MsSQL, Orders,
 * Login, Purchase, 销售 and 报表. Most calls wrap the blocking helper in Task.Run, so the awaiting
 * caller is not held while the database works. The class keeps no fields; state lives in those
 * static classes and in services resolved through DependencyService. Login copies the permission
 * fields from Authoritys into the 全局变量 service, so other code can read them afterwards.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.vb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace csApp.Services
{
    class sqlserverPos : IPos
    {
        public string GetConnectionString()
        {
            return MsSQL.ConnectionString;
        }
        /// <summary>
        /// Sets both 数据连接.con and MsSQL.ConnectionString so the two stay in step, then returns the
        /// value read back from MsSQL.
        /// </summary>
        public string SetConnectionString(string connectionString)
        {
            数据连接.con = connectionString;
            MsSQL.ConnectionString = connectionString;
            return MsSQL.ConnectionString;
        }


        /// <summary>
        /// Runs the blocking initialization on a pool thread and passes its string result through.
        /// </summary>
        public async Task<string> 初始化Async(string ConnectionString)
        {
            return await Task.Run(() => MsSQL.初始化(ConnectionString, true));
        }

        public string SQL_quiry1(string Sql_str, bool no_msg = false, bool debugMode = false)
        {
            return MsSQL.SQL_quiry1(Sql_str, no_msg, debugMode);
        }

        /// <summary>
        /// Same query as SQL_quiry1, but run on a pool thread so it can be awaited.
        /// </summary>
        public async Task<string> SQL_quiry1A(string Sql_str, bool no_msg = false, bool debugMode = false)
        {
            return await Task.Run(() => (MsSQL.SQL_quiry1(Sql_str, no_msg, debugMode)));
        }

        public void Log_sale(int OrderID, string Remark)
        {
            Orders.Set_log_sale(OrderID, Remark, 9999, "", "");
        }

        public async Task<bool> 用户登录(string Username, string Password, string con)
        {
            // Both services come from DependencyService, which by default hands back one shared
            // instance, so the writes below are seen by other code that resolves 全局变量.
            全局变量 全局 = DependencyService.Get<全局变量>();
            GlobalValue 公共 = DependencyService.Get<GlobalValue>();
            // The credential check runs off the calling thread; its boolean is stored as the
            // logged-in flag.
            bool result = await Task.Run(() => (Login.ChkLoginOneUser(Username, Password, con)));
            全局.用户权限.已登录 = result;

            // Permissions are copied from Authoritys whether or not the login succeeded.
            全局.用户权限.Config = Authoritys.Config;
            全局.用户权限.ReportDay = Authoritys.ReportDay;
            全局.用户权限.ReportMonth = Authoritys.ReportMonth;
            全局.用户权限.ReportHide = Authoritys.ReportHide;
            全局.用户权限.OrderList = Authoritys.OrderList;
            全局.用户权限.DelDB = Authoritys.DelDB;
            全局.用户权限.Sale_Product_Customer = Authoritys.Sale_Product_Customer;
            全局.用户权限.Purchase_PricePurchase = Authoritys.Purchase_PricePurchase;
            全局.用户权限.CustomerPay = Authoritys.CustomerPay;
            全局.用户权限.Vouchers = Authoritys.Vouchers;
            全局.用户权限.GodMode = Authoritys.GodMode;
            全局.用户权限.EmployeeID = Authoritys.EmployeeID;
            全局.用户权限.EmployeName = Authoritys.EmployeName;
            全局.用户权限.Email = Authoritys.Email;
            全局.用户权限.UidPublic = Authoritys.UidPublic;
            全局.用户权限.PhotoServer = Authoritys.PhotoServer;
            全局.用户权限.Language = Authoritys.Language;
            全局.用户权限.ProductionRecord = Authoritys.ProductionRecord;
            全局.用户权限.FeePaymentRecord = Authoritys.FeePaymentRecord;
            全局.用户权限.SalesRecord = Authoritys.SalesRecord;
            全局.用户权限.Picture = Authoritys.Picture;

            // Login.ErrMsg is kept as the login message for display.
            全局.用户权限.登录信息 = Login.ErrMsg;

            // Every attempt is logged with order ID 0, including failed ones. The text is "APP登录
            // [", the platform, "-", the device identifier, "] " and the UUID. This call runs
            // synchronously after the await.
            Log_sale(0, "APP登录 [" + Device.RuntimePlatform + "-" + 全局.Identifier + "] " + 公共.appSetting.UUID);

            // Same value as result, read back from the stored flag.
            return 全局.用户权限.已登录;
        }


        public async Task<List<Products>> 商品查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            return await Task.Run(() => 商品.查询(查询文字, ImageSaveToDB, 附加条件));
        }

        public async Task<string> 商品添加或更新Async(Products 商品)
        {
            return await Task.Run(() => DORVOLIO.Services.商品.添加或更新(商品));
        }

        public async Task<List<ProductsImage>> 获取商品图片Async(int ID = 0, bool ImageSaveToDB = false, string savefilepath = null)
        {
            return await Task.Run(() => 商品.获取商品图片(ID, ImageSaveToDB, savefilepath));
        }

        public async Task<List<Clients>> 客户查询Async(string 查询文字, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            // Search by text: the ID argument is left empty.
            return await Task.Run(() => 客户.查询(查询文字, "", ImageSaveToDB, 附加条件));
        }

        public async Task<List<Clients>> 客户资料按ID查询Async(string ID, bool ImageSaveToDB = false, string 附加条件 = "")
        {
            // Search by ID: the text argument is left empty and the same helper is used.
            return await Task.Run(() => 客户.查询("", ID, ImageSaveToDB, 附加条件));
        }

        public async Task<string> 客户添加或更新Async(Clients 客户)
        {
            return await Task.Run(() => DORVOLIO.Services.客户.添加或更新(客户));
        }

        /// <summary>
        /// Runs on the caller's thread, unlike most members here.
        /// </summary>
        public Order 销售新建单据()
        {
            return 销售.新建单据();
        }

        public Order 销售单据头(int OrderID)
        {
            return 销售.单据头(OrderID);
        }

        public async Task<List<OrderDetails>> 销售商品查询Async(string 查询文字, int New_OrderID, bool 可编辑, bool ImageSaveToDB, string 附加条件 = "")
        {
            return await Task.Run(() => 销售.查询商品(查询文字, New_OrderID, 可编辑, ImageSaveToDB, 附加条件));
        }

        public async Task<string> 销售商品下单Async(string SQL_OrderID, int SQL_Quantity, string SQL_BarCode, double SQL_UnitPrice, string SQL_Discount = "")
        {
            return await Task.Run(() => 销售.商品下单(SQL_OrderID, SQL_Quantity, SQL_BarCode, SQL_UnitPrice, SQL_Discount));
        }

        public async Task<string> 销售单据结账(int SQL_OrderID, bool isCheckout = true, string 收款方式 = "Cash", string 收款方式说明 = "Dinero.")
        {
            // The third argument to FinOrders is always true here.
            return await Task.Run(() => (Orders.FinOrders(SQL_OrderID, isCheckout, true, 收款方式, 收款方式说明)));
        }

        public void 销售ReplaceRemark(string New_OrderID, string Remark)
        {
            Orders.ReplaceRemark(New_OrderID, Remark);
        }

        public async Task<Order> 销售单据合计(string SQL_OrderID, Order OrderInfo)
        {
            return await Task.Run(() => 销售.单据合计(SQL_OrderID, OrderInfo));
        }

        public async Task<int> 进货新建单号(string OrderOnlineTxt = "", int SupplierID = 1, string Remark = "", string IP = "")
        {
            return await Task.Run(() => Purchase.NewPucharse(OrderOnlineTxt, SupplierID, Remark, IP));
        }

        public async Task 进货单下单(string New_PurcharseID, string SQL_BarCode, int SQL_Quantity, int SQL_Bultos = 0, int SQL_Bultos2nd = 0)
        {
            await Task.Run(() => Purchase.SavePucharseDetails(New_PurcharseID, SQL_BarCode, SQL_Quantity));
        }

        public async Task<string> 进货单据结账(int SQL_OrderID, bool isCheckout = true)
        {
            return await Task.Run(() => Purchase.FinPurchase(SQL_OrderID));
        }

        public List<Categories> Get类别表()
        {
            return 其他.类别查询();
        }

        public IEnumerable<int> Get类别IDlist()
        {
            // Get类别表 runs when this method is called; only the projection is deferred. Each call
            // queries again, so the ID list and the name list come from separate queries.
            return from myrow in Get类别表() select myrow.ID;
        }

        public IEnumerable<string> Get类别list()
        {
            return from myrow in Get类别表() select myrow.类别;
        }

        public async Task<List<Categories>> 类别查询Async()
        {
            return await Task.Run(() => 其他.类别查询());
        }

        public async Task<string> 用户更新Async(System.IO.Stream Image, int? EmployeeID)
        {
            return await Task.Run(() => 用户.更新(Image, EmployeeID));
        }

        public async Task<List<Order>> 日报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(() => 报表.日报表(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<ReportsMounth>> 月报表Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(() => 报表.月报表(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<ReportsMounth>> 年报表Async(DateTime Date1, DateTime Date2)
        {
            return await Task.Run(() => 报表.年报表(Date1, Date2));
        }

        public async Task<List<OrderTotal>> 日报表合计Async(DateTime Date1, DateTime Date2, string 查询条件 = "", string Group条件 = "")
        {
            return await Task.Run(() => 报表.日报表合计(Date1, Date2, 查询条件, Group条件));
        }

        public async Task<List<OrderFoots>> 单据票脚Async(int New_OrderID)
        {
            return await Task.Run(() => 报表.单据票脚(New_OrderID));
        }

        public async Task<List<Order>> 销售排行Async(DateTime Date1, DateTime Date2, string Group条件 = "GROUP BY Products.ProductName, Products.BarCode")
        {
            return await Task.Run(() => 报表.销售排行(Date1, Date2, Group条件));
        }

        public async Task<bool> PrintAsync(string prntype, string New_OrderID = "", string InvoiceInfo = "")
        {
            // Returns true once print returns; an exception from print faults the task instead.
            return await Task.Run(() =>
            {
                PrintTicket.print(prntype, New_OrderID, InvoiceInfo);

                return true;
            });
        }

        public async Task<bool> PrintA4Async(int New_OrderID, string mode = "print")
        {
            return await Task.Run(() =>
            {
                // The print request is logged against the order, with the mode in the remark.
                Orders.Set_log_sale(New_OrderID, "web 打印单据 " + mode, 0, "", "");
                // Queues a print job as a TaskList row holding "mode=ID". For example, mode
                // "print" with order 42 stores "print=42". Single quotes in mode are doubled so
                // the SQL literal stays intact, and a null mode becomes empty, giving "=42".
                MsSQL.SQL_quiry1(string.Format("INSERT INTO  TaskList (Task) VALUES('{0}={1}')", (mode ?? "").Replace("'", "''"), New_OrderID));

                return true;
            });
        }
    }
}
