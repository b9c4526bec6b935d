/*
 * One row of a daily report: the date, 客户名称, 电话 and the amount 金额.
 */
using System;

namespace DORVOLIO.Models
{
    public class ReportsDay
    {
        public DateTime 日期 { get; set; }
        public string 客户名称 { get; set; }
        public string 电话 { get; set; }
        public double 金额 { get; set; }
    }


}
