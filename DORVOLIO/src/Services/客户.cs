/*
 * Searches, reads, inserts and updates rows in the Customers table. 客户查询 holds the shared column
 * list, which ends in a trailing comma; 查询 appends either Picture or "null as Picture", then FROM
 * Customers and a WHERE clause. Dt2客户表 turns the returned rows into Clients objects, and 添加或更新
 * writes the text fields first and the picture bytes afterwards.
 */
using DORVOLIO.Core;
using System;
using System.Collections.Generic;

namespace DORVOLIO.Services
{
    public class 客户
    {
        /// <summary>
        /// 价格方式 is normalised: a null, a 0 or anything above 8 becomes 1, so PriceType 9 reads as 1
        /// while 3 stays 3. The trailing comma depends on a column being appended after it.
        /// </summary>
        static string 客户查询 =@"
SELECT CustomerID as ID
      ,isnull(CompanyName,'') as 客户名称
      ,isnull([Address],'') as 地址 
      ,isnull(Phone,'') as 电话
      ,isnull(ConsumerOnOrder,0) as 消费合计
      ,isnull(Remark,'') as 备注
      ,case when isdate(LastPurchaseDate)=1 then LastPurchaseDate else '1900-1-1' end as 最后消费日期
      ,isnull(TaxNumber,'') as 税号
      ,case when PriceType is null or PriceType=0 or PriceType>8 then 1 else PriceType end as 价格方式
      ,isnull(VIPID,'') as VIP卡号
      , ";
        /// <summary>
        /// Rows that fail conversion are logged and left out. Picture comes through "as byte[]", so
        /// a null or excluded picture gives null rather than an error.
        /// </summary>
        public static object Dt2客户表(System.Data.DataTable dt)
        {

            List<Models.Clients> listitems = new List<Models.Clients>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var Clients = new Models.Clients
                    {
                        ID = Convert.ToInt32(R["ID"].ToString()),
                        客户名称 = R["客户名称"].ToString(),
                        电话 = R["电话"].ToString(),
                        价格方式 = Convert.ToInt32(R["价格方式"].ToString()),
                        税号 = R["税号"].ToString(),
                        地址 = R["地址"].ToString(),
                        消费合计 = Convert.ToDouble(R["消费合计"].ToString()),
                        VIP卡号 = R["VIP卡号"].ToString(),
                        备注 = R["备注"].ToString(),
                        最后消费日期 =(DORVOLIO.Core.Tools.IsDate(R["最后消费日期"].ToString())? Convert.ToDateTime(R["最后消费日期"].ToString()) : Convert.ToDateTime("1900-1-1")),
                        Picture =R["Picture"] as byte[],          
                    };
                    listitems.Add(Clients);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        private static string SqlText(string 值)
        {
            return 值?.Replace("'", "''");
        }

        /// <summary>
        /// A keyword does a contains-match on name, address, phone, tax number and VIP card, and
        /// also on CustomerID when the keyword is numeric. With an empty keyword, a non-empty
        /// ClientID selects that one customer instead. "**" applies no filter.
        /// </summary>
        public static List<Models.Clients> 查询(string 查询文字, string ClientID = "", bool ImageSaveToDB = false, string 附加条件 = "")
        {
            string s = "";
            if (查询文字 != "**")
            {
                if (查询文字.Length > 0)
                {
                    DORVOLIO.调试.输出.Log("查询关键字 [" + 查询文字 + "]");
                    // Quotes are doubled once and the result is reused in every LIKE pattern.
                    string 关键字 = SqlText(查询文字);
                    s = @"where CompanyName like N'%" + 关键字 + "%' or Address like N'%" + 关键字 + "%' or Phone like '%" + 关键字 + "%' or TaxNumber like N'%" + 关键字 + "%' or VIPID like N'%" + 关键字 + "%'" + (DORVOLIO.Core.CoreTools.IsNumeric(查询文字)? " or CustomerID like '%"+ 关键字 + "%'":"");
                }
                else
                {
                    if (ClientID.Length > 0)
                    {
                        s = "where CustomerID=N'" + SqlText(ClientID) + "'";
                    }
                }
            }
         
            return (List<Models.Clients>)DORVOLIO.vb.MsSQL.数据连接.查询(
                客户查询 + " " +
                (ImageSaveToDB ? "" : "null as ") + " Picture FROM Customers " + s,DORVOLIO.Core.Data.指定格式.客户表);
        }

        //更新,
        public static string 添加或更新(DORVOLIO.Models.Clients 客户)
        {
            
            // A nonzero ID updates the row; otherwise the code inserts one and selects
            // scope_identity() to get the new CustomerID as text. Text fields pass through SqlText
            // before they are placed inside N'...' literals.
            string 查询 = DORVOLIO.vb.MsSQL.SQL_quiry1(
                 客户.ID != 0 ? $@"update Customers set 
       CompanyName=N'{SqlText(客户.客户名称)}'
      ,Address=N'{SqlText(客户.地址)}'
      ,Phone = N'{SqlText(客户.电话)}'
      ,Remark=N'{SqlText(客户.备注)}'
      ,TaxNumber=N'{SqlText(客户.税号)}'
      ,PriceType={客户.价格方式}
      ,VIPID=N'{SqlText(客户.VIP卡号)}' 
       Where CustomerID={客户.ID}"
                : $@"insert into Customers  
           (CompanyName,Address,Phone,
            Remark,TaxNumber,PriceType,VIPID) VALUES
           (N'{SqlText(客户.客户名称)}', 
            N'{SqlText(客户.地址)}', 
            N'{SqlText(客户.电话)}',
             N'{SqlText(客户.备注)}',
            N'{SqlText(客户.税号)}',
            {客户.价格方式},
            N'{SqlText(客户.VIP卡号)}'
            ) select scope_identity()");
            DORVOLIO.调试.输出.Log($"客户更新:{查询}");
            // The parsed identity is stored back on the model, so the picture update below can
            // address a newly inserted customer.
            if (客户.ID == 0 && Tools.IsNumeric(查询))
            {
                客户.ID = int.Parse(查询);
            }
            // The picture is written only when UpdateImage is set and bytes exist, and it is bound
            // as a VarBinary parameter rather than placed in the SQL text.
            if (客户.ID != 0 && 客户.UpdateImage && 客户.Picture != null)
            {
                string sqlCommandText = $"update Customers set Picture = @Content Where CustomerID={客户.ID}";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(DORVOLIO.vb.MsSQL.ConnectionString))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlCommandText, con))
                    {
                        cmd.Parameters.Add("@Content", System.Data.SqlDbType.VarBinary).Value = 客户.Picture;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }

            return 查询;
        }
    }
}
