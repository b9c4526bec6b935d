/*
 * Holds one row of a monthly report: a text 日期 value plus seven double amounts, with no logic of
 * its own.
 */
namespace DORVOLIO.Models;
public class ReportsMounth
{
    public string 日期 { get; set; }
    public double 营业额 { get; set; }
    public double 已收 { get; set; }
    public double 未收 { get; set; }
    public double 现金 { get; set; }
    public double VISA { get; set; }
    public double 其他 { get; set; }
    public double 汇款 { get; set; }
}
