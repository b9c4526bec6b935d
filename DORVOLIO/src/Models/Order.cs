/*
 * A flat record of one order's header: the client's details copied onto it, the document numbers,
 * status, amounts and who entered it.
 */
using System;

namespace DORVOLIO.Models
{
    /// <summary>
    /// PrintTicket fills its header from 日期, 客户名称, 电话, 销售员 and 合计 of one of these.
    /// </summary>
    public class Order
    {
        public int OrderID { get; set; }
        public DateTime 日期 { get; set; }
        /// <summary>
        /// Text here, while Clients.ID is an int.
        /// </summary>
        public string 客户ID { get; set; }
        public string 客户名称 { get; set; }
        public string 电话 { get; set; }
        public string 地址 { get; set; }
        public string 税号 { get; set; }
        public double 消费合计 { get; set; }
        public string 价格方式 { get; set; }
        public string VIP卡号 { get; set; }
        public DateTime 最后消费日期 { get; set; }
        public string FacturaID { get; set; }
        public string AlbaranID { get; set; }
        public string 状态 { get; set; }
        public double 合计 { get; set; }
        public double 已收 { get; set; }
        public double 未收 { get; set; }
        public string 备注 { get; set; }
        public string 开单机器 { get; set; }
        public string 销售员ID { get; set; }
        public string 销售员 { get; set; }
        public string UKEY { get; set; }
    }
}
