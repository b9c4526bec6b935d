/*
 * A plain settable object carrying a department that defaults to "product", plus info, warning and
 * debug text, and three integer counters.
 */
namespace DORVOLIO.Models
{
    public class SyncObject
    {
        public string department { get; set; } = "product";
        public string info { get; set; }
        public int 波 { get; set; }
        public int 已处理 { get; set; }
        public int 总文件 { get; set; }
        public string warning { get; set; }
        public string debuginfo { get; set; }
    }
}
