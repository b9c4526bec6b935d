/*
 * Holds the footer figures 数量, 包数量 and 合计 that 销售.Dt2单据票脚 fills for each row.
 */
using System;

namespace DORVOLIO.Models
{
    public class OrderFoots
    {
        public Single 数量 { get; set; }
        public Single 包数量 { get; set; }
        public Double 合计 { get; set; }
    }
}
