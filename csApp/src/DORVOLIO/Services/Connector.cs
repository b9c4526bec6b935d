using Microsoft.Extensions.DependencyInjection;

namespace DORVOLIO.Services
{
    public class Connector
    {
        /// <summary>
        /// The connection to the database named by coreID: the same server as
        /// DBConnectorApp.连接字符串2020 without a COREID, with coreID as the database. Returns
        /// {connection string, DSID}.
        /// </summary>
        public static string[] 建立连接字符串(string coreID)
        {
            var 公共 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>();
            var server = 公共.appSetting.IsLocalDB ? $"{公共.appSetting.IP}\\SQLEXPRESS,{公共.appSetting.PORT}" : "pos-server.example\\SQLEXPRESS,1200";
            return new string[] { $"Data Source={server};Initial Catalog={coreID};Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_PASSWORD;Connect Timeout=30", coreID };
        }
    }
}
