using DORVOLIO.Helpers;
using DORVOLIO.Models;

namespace DORVOLIO.Services
{
    /// <summary>
    /// The app's shared state (a DI singleton): 全局变量 plus the settings, the FreeSql connections
    /// to the store's database and to the photo-sync records, and whether this runs on Android.
    /// </summary>
    public class GlobalValue : 全局变量
    {
        public AppSetting appSetting { get; set; }
        public IFreeSql fsql { get; set; }
        public IFreeSql fsql_dropbox { get; set; }
        public bool IsAndroid { get; set; }
    }
}
