/*
 * Pairs a date with an amount, giving one row of the 代金券 report.
 */
using System;

namespace DORVOLIO.Models
{
    public class Reports代金券
    {
        public DateTime 日期 { get; set; }
        public double 金额 { get; set; }

    }


}
