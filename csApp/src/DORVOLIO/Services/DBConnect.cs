/*
 * Builds a SQL Server connection string plus database name, from Connector when a core ID is given
 * or from the app settings otherwise. The test method opens it and reports the outcome in an
 * alert.
 */
using DORVOLIO.Services;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DORVOLIO.Services
{
    public class DBConnect : DORVOLIO.ViewModels.BaseViewModel
    {
        public string[] con(string coreID)
        {
            if (!string.IsNullOrWhiteSpace(coreID))
            {
                return Connector.建立连接字符串(coreID);
            }
            else
            {
                // Element 0 is the connection string and element 1 the catalog name. IsLocalDB
                // chooses the configured IP and port; otherwise a fixed server and port are used.
                return new string[] {
                   公共.appSetting.IsLocalDB ?
                          $@"Data Source={公共.appSetting.IP}\SQLEXPRESS,{公共.appSetting.PORT};Initial Catalog={公共.appSetting.DSID};Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_DB_PASSWORD;Connect Timeout=30"

                : $@"Data Source=pos-server.example\SQLEXPRESS,1200;Initial Catalog={公共.appSetting.DSID};Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_DB_PASSWORD;Connect Timeout=30"
                    ,公共.appSetting.DSID
                };
            }
        }

        public async Task<string[]> 测试连接(string coreID)
        {
            try
            {
                // The connection is opened and disposed at once, only to prove it can connect; con
                // is then called again to build the result.
                using (var 连接 = new SqlConnection(con(coreID)[0])) 连接.Open();
                await Application.Current.MainPage.DisplayAlert("连接成功.", null, "确定");
                return con(coreID);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("连接错误 ", "错误代码 " + e.HResult, "确定");
            }

            // Reached only after the catch, so null tells the caller the test failed.
            return null;

        }
    }
}
