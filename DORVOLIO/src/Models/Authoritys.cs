/*
 * Holds the signed-in state, a set of per-feature Boolean permission flags and the identity
 * details of the logged-in employee as plain public fields. It has no logic, so nothing here
 * enforces a flag; whatever code reads them decides access.
 */
using System;

namespace DORVOLIO.Models
{
    public class Authoritys
    {
        
        
        public Boolean 已登录;
        public string 登录信息;
        
        //权限
        public Boolean Config;
        public Boolean ReportDay;
        public Boolean ReportMonth;
        public Boolean ReportHide;
        public Boolean OrderList;
        public Boolean DelDB;
        public Boolean Sale_Product_Customer;
        public Boolean Purchase_PricePurchase;
        public Boolean CustomerPay;
        public Boolean Vouchers;
        public Boolean GodMode;
        
        
        /// <summary>
        /// Nullable, so an absent employee ID can be told apart from an ID of 0.
        /// </summary>
        public Int32? EmployeeID;//已经登录的员工的ID
        public String EmployeName;//已经登录的员工的姓名
        public String Email;
        public String UidPublic;
        public string PhotoServer;
        public string Language;
        public Int32 ProductionRecord;
        public Int32 FeePaymentRecord;
        public Int32 SalesRecord;
        
        
    }
}
