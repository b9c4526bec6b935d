using System;
using System.Data;
using System.Data.SqlClient;
using DORVOLIO.Services;
using static DORVOLIO.Core.Data;

namespace DORVOLIO.vb
{
    /// <summary>
    /// The data layer over SQL Server: one connection string, plain SQL text in, text or lists out.
    /// </summary>
    public static class MsSQL
    {
        public static string ConnectionString { get; set; }

        /// <summary>
        /// Connects with the connection string and keeps it. Returns the server's version, or null
        /// when the database can't be reached (with 检查数据, also when it holds no Products table).
        /// </summary>
        public static string 初始化(string connectionString, bool 检查数据 = false)
        {
            ConnectionString = connectionString;
            数据连接.con = connectionString;
            try
            {
                using (var con = new SqlConnection(connectionString))
                {
                    con.Open();
                    if (检查数据)
                    {
                        using (var cmd = new SqlCommand("select count(*) from Products", con))
                            cmd.ExecuteScalar();
                    }
                    return con.ServerVersion;
                }
            }
            catch (Exception ex)
            {
                调试.输出.Log("数据连接异常 : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the batch and returns the first cell of its first result as text: "" for no row,
        /// NULL, or an error.
        /// </summary>
        public static string SQL_quiry1(string sql, bool no_msg = false, bool debugMode = false)
        {
            if (debugMode) 调试.输出.Log(sql);
            try
            {
                using (var con = new SqlConnection(ConnectionString))
                using (var cmd = new SqlCommand(sql, con))
                {
                    con.Open();
                    var 值 = cmd.ExecuteScalar();
                    return 值 == null || 值 == DBNull.Value ? "" : 值.ToString();
                }
            }
            catch (Exception ex)
            {
                if (!no_msg) 调试.输出.Log("SQL错误 : " + ex.Message + "\r\n" + sql);
                return "";
            }
        }

        /// <summary>
        /// Runs new SQL with its values as parameters (@p0, @p1 ...), returning the first cell
        /// as SQL_quiry1 does.
        /// </summary>
        internal static string SQL参数(string sql, params object[] 值)
        {
            try
            {
                using (var con = new SqlConnection(ConnectionString))
                using (var cmd = new SqlCommand(sql, con))
                {
                    for (int i = 0; i < 值.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, 值[i] ?? DBNull.Value);
                    con.Open();
                    var r = cmd.ExecuteScalar();
                    return r == null || r == DBNull.Value ? "" : r.ToString();
                }
            }
            catch (Exception ex)
            {
                调试.输出.Log("SQL错误 : " + ex.Message + "\r\n" + sql);
                return "";
            }
        }

        /// <summary>
        /// The WHERE fragment (without "where") that matches the text in the barcode, the user code
        /// or the name of Products.
        /// </summary>
        public static string 查询商品Where(string 查询文字, int 模式, bool 精确)
        {
            string 关键字 = 查询文字.Replace("'", "''");
            return "(Products.BarCode like N'%" + 关键字 + "%' or Products.UserCode like N'%" + 关键字 +
                "%' or Products.ProductName like N'%" + 关键字 + "%')";
        }

        public class 数据连接
        {
            public static string con { get; set; }

            /// <summary>
            /// Fills a table from the SQL and hands it to the converter for the format. On an error
            /// the converter gets an empty table, so the list is empty but of its type.
            /// </summary>
            public static object 查询(string sql, 指定格式 格式, string debug = null)
            {
                if (debug != null) 调试.输出.Log(sql);
                var dt = new DataTable();
                try
                {
                    using (var da = new SqlDataAdapter(sql, con ?? ConnectionString))
                        da.Fill(dt);
                }
                catch (Exception ex)
                {
                    调试.输出.Log("查询错误 : " + ex.Message + "\r\n" + sql);
                    dt = new DataTable();
                }
                switch (格式)
                {
                    case 指定格式.商品表: return 商品.Dt2商品表(dt);
                    case 指定格式.商品图片表: return 商品.Dt2商品图片表(dt);
                    case 指定格式.客户表: return 客户.Dt2客户表(dt);
                    case 指定格式.销售表: return 销售.Dt2销售表(dt);
                    case 指定格式.销售表合计: return 销售.Dt2销售表合计(dt);
                    case 指定格式.单据票脚: return 销售.Dt2单据票脚(dt);
                    case 指定格式.销售详表: return 销售.Dt2销售详表(dt);
                    case 指定格式.月报表: return 报表.Dt2月报表(dt);
                    case 指定格式.销售排行: return 报表.Dt2销售排行(dt);
                    case 指定格式.日报表: return 报表.Dt2日报表(dt);
                    case 指定格式.代金券: return 报表.Dt2代金券(dt);
                    case 指定格式.类别: return 其他.Dt2类别(dt);
                    default: return dt;
                }
            }
        }
    }
}

namespace DORVOLIO
{
    /// <summary>
    /// MsSQL.数据连接 under the short name that the services use.
    /// </summary>
    public class 数据连接 : vb.MsSQL.数据连接
    {
    }
}
