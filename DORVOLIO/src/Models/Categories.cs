/*
 * Pairs a numeric ID with a category name; ToString yields, for example, "ID:3,类别:Tools".
 */
namespace DORVOLIO.Models
{
    public class Categories 
    {
        public int ID { get; set; }

        public string 类别 { get; set; }
        public override string ToString()
        {
            return string.Format("ID:{0},类别:{1}", ID, 类别);
        }
    }
}
