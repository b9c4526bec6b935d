using DORVOLIO.Models;
using DORVOLIO.vb;

namespace DORVOLIO.Models
{
    /// <summary>
    /// Declares one method that returns a 全局变量 instance.
    /// </summary>
    public interface ICfg
    {
        全局变量 app配置项();
    }
}
