/*
 * Builds an order's receipt as ESC/POS bytes from its header and lines and sends it over TCP to
 * the printer named at login. It also brings the database up to an embedded schema.sql, creating
 * missing tables and adding missing columns, and turns category rows into a list. The ticket reads
 * MsSQL.ConnectionString and Login.Session.PrinterIP, so it needs a login and a set connection
 * string first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using DORVOLIO.Services;

namespace DORVOLIO.vb
{
    /// <summary>
    /// 打印小票(IP直连): the order's ticket as ESC/POS, sent by TCP to the receipt printer that the
    /// staff row names (Session.PrinterIP, "host" or "host:port", port 9100 by default).
    /// </summary>
    public static class PrintTicket
    {
        public static void print(string prntype, string OrderID, string InvoiceInfo)
        {
            string 打印机 = Login.Session.PrinterIP;
            if (string.IsNullOrWhiteSpace(打印机))
            {
                调试.输出.Log("未设置小票打印机");
                return;
            }
            // "printer:9101" gives host printer and port 9101; "printer" alone gives port 9100. A
            // non-numeric port throws inside the try and is only logged.
            string[] 地址 = 打印机.Trim().Split(':');
            // Built before the try, so a non-numeric OrderID or a query error reaches the caller.
            byte[] 小票 = 生成小票(int.Parse(OrderID), InvoiceInfo);
            try
            {
                using (var client = new TcpClient(地址[0], 地址.Length > 1 ? int.Parse(地址[1]) : 9100))
                using (var s = client.GetStream())
                    s.Write(小票, 0, 小票.Length);
            }
            catch (Exception ex)
            {
                调试.输出.Log("打印错误 : " + ex.Message);
            }
        }

        /// <summary>
        /// Header (order, date, client, salesman), a line per product and the total, then the cut.
        /// Text is GB18030, as Chinese receipt printers read it.
        /// </summary>
        static byte[] 生成小票(int OrderID, string InvoiceInfo)
        {
            // GB18030 is a code page that GetEncoding finds on .NET Core only once this provider
            // is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var gb = Encoding.GetEncoding("GB18030");
            var ms = new MemoryStream();
            void 命令(params byte[] b) => ms.Write(b, 0, b.Length);
            void 文字(string t) { var b = gb.GetBytes(t + "\n"); ms.Write(b, 0, b.Length); }

            Models.Order 单据 = 销售.单据头(OrderID);
            var dt = new DataTable();
            using (var da = new SqlDataAdapter("select ProductName, Quantity, UnitPrice, Discount from [Order Details] where OrderID=@p0 order by ID", MsSQL.ConnectionString))
            {
                da.SelectCommand.Parameters.AddWithValue("@p0", OrderID);
                da.Fill(dt);
            }

            命令(0x1B, 0x40);              // ESC @ 初始化
            命令(0x1B, 0x61, 1);           // ESC a 1 居中
            命令(0x1B, 0x21, 0x30);        // ESC ! 倍高倍宽
            文字("No." + OrderID);
            命令(0x1B, 0x21, 0);
            文字(单据.日期.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            命令(0x1B, 0x61, 0);           // 左对齐
            if (单据.客户名称.Length > 0) 文字(单据.客户名称 + " " + 单据.电话);
            if (!string.IsNullOrEmpty(InvoiceInfo)) 文字(InvoiceInfo);
            文字(单据.销售员);
            文字(new string('-', 32));
            foreach (DataRow R in dt.Rows)
            {
                double 数量 = Convert.ToDouble(R["Quantity"]), 价格 = Convert.ToDouble(R["UnitPrice"]), 折扣 = Convert.ToDouble(R["Discount"]);
                // Price 2.50, quantity 3, discount 10: 2.5 × 3 × 90 / 100 = 6.75, printed as "  3
                // x 2.50 -10% = 6.75"; a zero discount prints no percent.
                double 金额 = Math.Round(价格 * 数量 * (100 - 折扣) / 100, 2);
                文字(R["ProductName"].ToString());
                文字(string.Format(CultureInfo.InvariantCulture, "  {0} x {1:0.00}{2} = {3:0.00}", 数量, 价格, 折扣 == 0 ? "" : " -" + 折扣 + "%", 金额));
            }
            文字(new string('-', 32));
            命令(0x1B, 0x21, 0x10);        // 倍高
            // The total comes from the order header, not from summing the lines above.
            文字(string.Format(CultureInfo.InvariantCulture, "合计: {0:0.00}", 单据.合计));
            命令(0x1B, 0x21, 0);
            命令(0x1B, 0x64, 4);           // ESC d 4 走纸
            // GS V 66 0 feeds to the cut position and then makes a partial cut.
            命令(0x1D, 0x56, 0x42, 0);     // GS V 切纸
            return ms.ToArray();
        }
    }

    public static class UpdateDB
    {
        /// <summary>
        /// Brings the database up to the schema script that ships with this assembly: a missing
        /// table is created, a missing column added.
        /// </summary>
        public static void updateDB()
        {
            string 脚本;
            using (var r = new StreamReader(typeof(UpdateDB).Assembly.GetManifestResourceStream("schema.sql")))
                脚本 = r.ReadToEnd();
            // Each match is one CREATE TABLE statement whose body ends at the first line that is
            // exactly ");". Group 1 is the name, bare or bracketed, and group 2 holds the column
            // lines.
            foreach (Match 表 in Regex.Matches(脚本, @"CREATE TABLE (\[[^\]]+\]|\w+) \((.*?)\r?\n\);", RegexOptions.Singleline))
            {
                string 表名 = 表.Groups[1].Value;
                var dt = new DataTable();
                try
                {
                    // top 0 reads just the column list; a SqlException here is taken to mean the
                    // table is missing, and the whole statement is run.
                    using (var da = new SqlDataAdapter("select top 0 * from " + 表名, MsSQL.ConnectionString))
                        da.Fill(dt);
                }
                catch (SqlException)
                {
                    执行(表.Value);
                    continue;
                }
                // Splits at a comma that ends a line, so each column definition must sit on its
                // own line.
                foreach (string 列 in Regex.Split(表.Groups[2].Value, @",\s*\r?\n"))
                {
                    string 定义 = 列.Trim();
                    // The first word with brackets trimmed is the name: "[Discount] int" gives
                    // Discount. Existing columns are never altered.
                    if (!dt.Columns.Contains(定义.Split(' ')[0].Trim('[', ']')))
                        执行("ALTER TABLE " + 表名 + " ADD " + 定义);
                }
            }
        }

        static void 执行(string sql)
        {
            using (var con = new SqlConnection(MsSQL.ConnectionString))
            using (var cmd = new SqlCommand(sql, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }

    public static class 其他
    {
        public static object Dt2类别(DataTable dt)
        {
            var listitems = new List<Models.Categories>();
            foreach (DataRow R in dt.Rows)
            {
                // A row that fails to convert is logged and skipped; the others are kept.
                try
                {
                    listitems.Add(new Models.Categories { ID = Convert.ToInt32(R["ID"].ToString()), 类别 = R["类别"].ToString() });
                }
                catch (Exception ex)
                {
                    调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        public static List<Models.Categories> 类别查询()
        {
            // The cast holds because the 类别 format goes to Dt2类别. The aliases supply the ID and 类别
            // columns it reads, and a failed query yields an empty list.
            return (List<Models.Categories>)MsSQL.数据连接.查询("select CategoryID as ID, CategoryName as 类别 from Categories order by CategoryID", Core.Data.指定格式.类别);
        }
    }
}
