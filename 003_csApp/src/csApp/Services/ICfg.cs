using DORVOLIO.Models;
using DORVOLIO.vb;

namespace csApp.Services
{
    public interface ICfg
    {
        全局变量 app配置项();
    }
}
