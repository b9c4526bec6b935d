/*
 * Extends Products with order-line fields: the owning OrderID, the price 价格1, the quantity 数量, the
 * note 备注 and the editable flag.
 */
using System;

namespace DORVOLIO.Models
{
    public class OrderDetailsB : Products
    {
        public int ID { get; set; }
        public int OrderID { get; set; }
       
        public Double 价格1 { get; set; }
        public Single 数量 { get; set; }
        public String 备注 { get; set; }
        public Boolean 可编辑 { set; get; }
    }
}
