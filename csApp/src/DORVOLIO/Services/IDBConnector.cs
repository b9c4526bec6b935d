using System.Threading.Tasks;

namespace DORVOLIO.Services
{
    /// <summary>Builds and tests the database connections (DBConnectorApp).</summary>
    public interface IDBConnector
    {
        Task<string[]> 测试连接Async(string coreID, bool show_info = true);

        string[] 连接字符串2020(string coreID);

        IFreeSql fsql_dropbox();
    }
}
