/*
 * Pairs an ID with a status string; 状态List is one static array of nine status labels shared by all
 * instances.
 */
namespace DORVOLIO.Models
{
    public class MarketingNO
    {
        public int ID { get; set; }
        public string 状态 { get; set; }
        public static string[] 状态List = new string[] {"正常","预定", "停产","断货","状态", "特价", "促销", "热卖","新品"};
        

    }
}
