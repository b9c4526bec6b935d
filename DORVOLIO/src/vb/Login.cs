/*
 * Checks a user's password against their Config row and, on success, copies that row's rights,
 * identity and settings into the process-wide static fields of AuthoritysOld and Session, which
 * later queries and printing read. Each attempt first resets AuthoritysOld, so it reflects only
 * the last attempt. Session is written only on success and otherwise keeps its previous values.
 * ErrMsg carries the reason for a failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DORVOLIO.vb.Login
{
    /// <summary>
    /// What the login reads from the staff row for the queries that follow.
    /// </summary>
    public static class Session
    {
        public static string PhotoServer { get; set; }
        public static int SupplierID { get; set; }
        /// <summary>
        /// The receipt printer, "host" or "host:port", that PrintTicket sends to.
        /// </summary>
        public static string PrinterIP { get; set; }
    }
}

namespace DORVOLIO.vb
{
    /// <summary>
    /// The rights of the staff member who logged in last.
    /// </summary>
    public static class AuthoritysOld
    {
        public static bool Config, ReportDay, ReportMonth, ReportHide, OrderList, DelDB, Sale_Product_Customer,
            Purchase_PricePurchase, CustomerPay, Vouchers, GodMode;
        public static int? EmployeeID;
        public static string EmployeName, Email, UidPublic, PhotoServer, Language;
        public static int ProductionRecord, FeePaymentRecord, SalesRecord;
    }
}

namespace DORVOLIO
{
    public static class Login
    {
        /// <summary>
        /// "" after a success; otherwise the database error or the wrong-credentials message.
        /// </summary>
        public static string ErrMsg { get; set; } = "";

        /// <summary>
        /// Checks the user and password against the staff rows of Config and loads the rights into
        /// AuthoritysOld, and the photo server, supplier and printer into Session.
        /// </summary>
        public static bool ChkLoginOneUser(string user, string password, string connectionString)
        {
            ErrMsg = "";
            // Reflection resets every public field: bools to false, ints to 0, and EmployeeID and
            // the strings to null, so a failed attempt leaves no rights.
            清除权限();
            var dt = new DataTable();
            try
            {
                using (var da = new SqlDataAdapter("select * from Config where UserID=@p0", connectionString))
                {
                    // A null user is sent as "", which can only match a row with an empty UserID.
                    da.SelectCommand.Parameters.AddWithValue("@p0", user ?? "");
                    da.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                return false;
            }
            // Only the first row is checked, by exact ordinal comparison; a NULL or non-text
            // Password counts as "", so it matches an empty or null password.
            if (dt.Rows.Count == 0 || !string.Equals(dt.Rows[0]["Password"] as string ?? "", password ?? ""))
            {
                ErrMsg = "用户名或密码错误";
                return false;
            }
            DataRow R = dt.Rows[0];
            // NULL cells read as false, 0 and ""; so after a success a NULL EmployeeID becomes 0,
            // not null, and the strings become "", not null.
            bool 权(string 列) => R[列] != DBNull.Value && Convert.ToBoolean(R[列]);
            int 数(string 列) => R[列] == DBNull.Value ? 0 : Convert.ToInt32(R[列]);
            string 文(string 列) => R[列] == DBNull.Value ? "" : R[列].ToString();
            vb.AuthoritysOld.Config = 权("Config");
            vb.AuthoritysOld.ReportDay = 权("ReportDay");
            vb.AuthoritysOld.ReportMonth = 权("ReportMonth");
            vb.AuthoritysOld.ReportHide = 权("ReportHide");
            vb.AuthoritysOld.OrderList = 权("OrderList");
            vb.AuthoritysOld.DelDB = 权("DelDB");
            vb.AuthoritysOld.Sale_Product_Customer = 权("Sale_Product_Customer");
            vb.AuthoritysOld.Purchase_PricePurchase = 权("Purchase_PricePurchase");
            vb.AuthoritysOld.CustomerPay = 权("CustomerPay");
            vb.AuthoritysOld.Vouchers = 权("Vouchers");
            vb.AuthoritysOld.GodMode = 权("GodMode");
            vb.AuthoritysOld.EmployeeID = 数("EmployeeID");
            vb.AuthoritysOld.EmployeName = 文("EmployeName");
            vb.AuthoritysOld.Email = 文("Email");
            vb.AuthoritysOld.UidPublic = 文("UidPublic");
            vb.AuthoritysOld.PhotoServer = 文("PhotoServer");
            vb.AuthoritysOld.Language = 文("Language");
            vb.AuthoritysOld.ProductionRecord = 数("ProductionRecord");
            vb.AuthoritysOld.FeePaymentRecord = 数("FeePaymentRecord");
            vb.AuthoritysOld.SalesRecord = 数("SalesRecord");
            // The photo server is kept in both places.
            vb.Login.Session.PhotoServer = vb.AuthoritysOld.PhotoServer;
            vb.Login.Session.SupplierID = 数("SupplierID");
            vb.Login.Session.PrinterIP = 文("PrinterIP");
            return true;
        }

        static void 清除权限()
        {
            // GetFields returns the public fields; a plain value type gets its default from
            // Activator, while Nullable and reference types get null.
            foreach (var f in typeof(vb.AuthoritysOld).GetFields())
                f.SetValue(null, f.FieldType.IsValueType && Nullable.GetUnderlyingType(f.FieldType) == null ? Activator.CreateInstance(f.FieldType) : null);
        }
    }
}
