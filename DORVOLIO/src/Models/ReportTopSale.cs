/*
 * One row of a sales ranking: the product 商品 with its 销售量 and 金额 as doubles.
 */
using System;

namespace DORVOLIO.Models
{
    public class ReportTopSale
    {
        public string 商品 { get; set; }
        public Double 销售量 { get; set; }
        public Double 金额 { get; set; }



    }


}
