/*
 * Names the row shapes a query result can be read into; 销售 passes 销售详表 and 销售表 to 数据连接.查询 to
 * choose the list type it gets back.
 */
namespace DORVOLIO.Core
{
    public static class Data
    {
        public enum 指定格式
        {
            原始表,
            商品表,
            客户表,
            销售表,
            销售详表,
            用户表,
            日报表,
            月报表,
            销售排行,
            代金券,
            年报表,
            欠款表,
            资产负债表,
            销售总表,
            商品经营历程,
            销售表合计,
            单据票脚,
            状态,
            类别,
            商品图片表
        }
    }
}
