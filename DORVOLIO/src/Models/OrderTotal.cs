using System;

namespace DORVOLIO.Models
{
    /// <summary>
    /// Carries the three doubles 合计, 已收 and 未收 that 销售.Dt2销售表合计 fills for each row.
    /// </summary>
    public class OrderTotal
    {
        public Double 合计 { get; set; }
        public Double 已收 { get; set; }
        public Double 未收 { get; set; }
    }


}
