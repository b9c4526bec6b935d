/*
 * Turns SQL Server product rows into Products and ProductsImage lists, builds product search
 * queries, saves product pictures into a local folder and writes product records. 查询 and 获取商品图片
 * build SQL text and hand it to 数据连接.查询 with a 指定格式 value; the column aliases they select match
 * the names that Dt2商品表 and Dt2商品图片表 read. Session.PhotoServer is read by both the search and the
 * picture cache. 添加或更新 first runs an update or an insert through SQL_quiry1, takes a new ID from
 * the returned text, and only then stores image bytes with a separate parameterised command.
 */
using DORVOLIO.Core;
using DORVOLIO.Models;
using DORVOLIO.vb;
using DORVOLIO.vb.Login;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static DORVOLIO.Core.Data;
using static DORVOLIO.vb.MsSQL;

namespace DORVOLIO.Services
{
    public class 商品
    {
        /// <summary>
        /// Reads every column by its alias name through ToString and Convert. A row whose
        /// conversion throws is logged and skipped, so the list can be shorter than dt.Rows; a
        /// DBNull numeric column becomes "" and makes Convert throw.
        /// </summary>
        public static object Dt2商品表(System.Data.DataTable dt)
        {
            List<Products> listitems = new List<Products>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    // 日期 falls back to 1900-1-1 when Tools.IsDate rejects the text, and the "as
                    // byte[]" cast gives a null Image for DBNull instead of throwing.
                    var Products = new Products
                    {
                        ID = Convert.ToInt32(R["ID"].ToString()),
                        条码 = R["条码"].ToString(),
                        编号 = R["编号"].ToString(),
                        商品 = R["商品"].ToString(),
                        成本 = Convert.ToDouble(R["成本"].ToString()),
                        价格 = Convert.ToDouble(R["价格"].ToString()),
                        价格2 = Convert.ToDouble(R["价格2"].ToString()),
                        价格3 = Convert.ToDouble(R["价格3"].ToString()),
                        价格4 = Convert.ToDouble(R["价格4"].ToString()),
                        价格5 = Convert.ToDouble(R["价格5"].ToString()),

                        折扣 = Convert.ToInt32(R["折扣"].ToString()),
                        库存 = Convert.ToSingle(R["库存"].ToString()),
                        QuantityPerUnit = Convert.ToInt32(R["QuantityPerUnit"].ToString()),
                        图片 = R["图片"].ToString(),
                        日期 = (DORVOLIO.Core.Tools.IsDate(R["日期"].ToString()) ? Convert.ToDateTime(R["日期"].ToString()) : Convert.ToDateTime("1900-1-1")),
                        QuantityPerUnit2nd = Convert.ToInt32(R["QuantityPerUnit2nd"].ToString()),
                        CategoryID = Convert.ToInt32(R["CategoryID"].ToString()),
                        MarketingNO = Convert.ToInt32(R["MarketingNO"].ToString()),
                        Image = R["Image"] as byte[],
                        StorageLocation = R["StorageLocation"].ToString(),
                        Tax = Convert.ToDouble(R["Tax"].ToString()),

                    };
                    listitems.Add(Products);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        /// <summary>
        /// Follows the same per-row pattern as Dt2商品表 for the ID, 图片 and Image columns: a bad row
        /// is logged and left out.
        /// </summary>
        public static object Dt2商品图片表(System.Data.DataTable dt)
        {
            List<ProductsImage> listitems = new List<ProductsImage>();
            foreach (System.Data.DataRow R in dt.Rows)
            {
                try
                {
                    var productsImage = new ProductsImage
                    {
                        ID = Convert.ToInt32(R["ID"].ToString()),
                        图片 = R["图片"].ToString(),
                        Image = R["Image"] as byte[],

                    };
                    listitems.Add(productsImage);
                }
                catch (Exception ex)
                {
                    DORVOLIO.调试.输出.Log("查询错误 : " + ex.Message);
                }
            }
            return listitems;
        }

        /// <summary>
        /// Puts the optional keyword filter in front of 附加条件 to form the WHERE clause. "**" or an
        /// empty keyword leaves only 附加条件 in the filter.
        /// </summary>
        public static List<Products> 查询(string 查询文字, bool ImageSaveToDB , string 附加条件 = "")
        {
            string s = "";
            string 商品图片路径 = Session.PhotoServer;
            if (查询文字 != "**")
            {
                if (查询文字.Length > 0)
                {
                    调试.输出.Log("查询关键字 [" + 查询文字 + "]");
                    s = MsSQL.查询商品Where(查询文字, 0, false);
                }
            }

            s = s + 附加条件;
            // Strips a leading " and" (case-insensitive) so that 附加条件 can be written as a
            // follow-on condition. Example: " and CategoryID=3" with no keyword loses "and " at
            // index 1 and becomes " CategoryID=3", then "where  CategoryID=3".
            if (s.StartsWith(" and", StringComparison.OrdinalIgnoreCase))
            {
                s =s.Remove(1,4);
            }
            if (s.Length > 0)
            {
                s = "where " + s;
            }

            // The isnull defaults keep Dt2商品表 conversions from failing, and pack sizes default to
            // 1. 图片 is PhotoServer + Picture + ".jpg", or empty when Picture is null or the path
            // is 'NO'. With ImageSaveToDB false the statement selects "null as Image", so the blob
            // is not sent but the column still exists for the converter. Sorting by DATALENGTH
            // first puts shorter codes ahead: "9", "10", "100".
            return  (List<Products>)数据连接.查询(@"
select  
BarCode as 条码, 
UserCode as 编号,
ProductName as 商品,
isnull(PricePurchase,0) as 成本,
isnull(UnitPrice,0) as 价格,
isnull(UnitPrice2,0) as 价格2,
isnull(UnitPrice3,0) as 价格3,
isnull(UnitPrice4,0) as 价格4,
isnull(UnitPrice5,0) as 价格5,
isnull(Tax,0) as Tax,
isnull(Discount,0) as 折扣,
isnull(UnitsInStock,0) as 库存,
isnull(QuantityPerUnit,1) as QuantityPerUnit,
isnull(QuantityPerUnit2nd,1) as QuantityPerUnit2nd,
isnull(CategoryID,0) as CategoryID,
isnull(MarketingNO,0) as MarketingNO,
Convert(varchar(10),Convert(DateTime, case when ProductName3 is null then '1900-1-1' else ProductName3 end ),23) as 日期,
case when cast(Products.Picture as nvarchar(max)) is null then '' else case when '" + 商品图片路径 + @"' = 'NO' or '" + 商品图片路径 + @"' is null then '' else '" + 商品图片路径 + @"' + cast(Products.Picture as nvarchar(max)) + '.jpg' end end as 图片,
" + (ImageSaveToDB ? "" : "null as ")+ @"Image,StorageLocation,
ProductID as ID 
from products 
" + s + @" 
ORDER BY DATALENGTH(Products.UserCode),Products.UserCode", 指定格式.商品表);
        }
        /// <summary>
        /// ID 0 selects every product that has Picture or Image data; any other ID narrows the
        /// query to that product. Picture values 'xxx' and 'old' count as no picture.
        /// </summary>
        public static List<ProductsImage > 获取商品图片(int ID = 0, bool ImageSaveToDB = false, string savefilepath = null)
        {
            string apseestatic = Session.PhotoServer;

            List<ProductsImage> 查询 =  (List<ProductsImage>)数据连接.查询(@"
select
ProductID as ID , 
case when 
	Products.Picture is null or 
	cast(Picture as nvarchar(max)) ='xxx' or 
	cast(Picture as nvarchar(max)) ='old' 
then null else cast(Picture as nvarchar(max)) end as 图片 ,
" + (ImageSaveToDB ? "" : "null as ") + @"Image 
from products " +
(ID == 0 ? "where datalength(Picture)>0 or datalength(Image)>0" :" where (datalength(Picture)>0 or datalength(Image)>0) and ProductID =" + ID)+
@" ", 指定格式.商品图片表);

            // Qty counts the pictures written or downloaded without an exception. It is only
            // logged.
            int Qty = 0;
            csDownloader downloader = new csDownloader();
            
            foreach (ProductsImage p in 查询)
            {
                try
                {
                    // Stored bytes take priority over the HTTP source. savefilepath must be set,
                    // because Path.Combine throws on null.
                    if (p.Image != null)
                    {
                        调试.输出.Log($"保存数据库图片缓存: {p.ID}.jpg");
                        Tools.BytesToFile(p.Image, Path.Combine(savefilepath, $"{p.ID}.jpg"));
                        ++Qty;
                    }
                    else
                    {
                        // 图片 here is the raw Picture name, so the URL is built as PhotoServer +
                        // "/" + name + ".jpg", without the prefix that 查询 adds.
                        if (!string.IsNullOrEmpty(p.图片) && apseestatic != null && apseestatic.Length > 0)
                        {
                            调试.输出.Log($"保存http图片缓存: {p.ID}.jpg /r/n 来源: {apseestatic}{p.图片}.jpg");
                            downloader.DownloadFile(apseestatic + "/" + p.图片+".jpg", savefilepath);
                            ++Qty;
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrowing means the first failed save ends the loop, and the method returns
                    // no list.
                    throw;
                }
            }
            调试.输出.Log($"图片缓存完成:{ Qty}");
            return 查询;
        }

        /// <summary>
        /// Doubles single quotes so that a value fits inside an N'...' literal: O'Neil becomes
        /// O''Neil. A null stays null and interpolates as an empty string, giving N''.
        /// </summary>
        private static string SqlText(string 值)
        {
            return 值?.Replace("'", "''");
        }

        //更新,
        public static string 添加或更新(Products 商品)
        {
            // A nonzero ID updates that row; otherwise the code inserts a row and selects
            // scope_identity() to return the new key. FormattableString.Invariant formats doubles
            // with a '.' separator, so 1.5 never becomes "1,5", which would split the value list.
            // ProductName3 receives today's date as yyyy-mm-dd, and 查询 reads it back as 日期.
            string 查询 = MsSQL.SQL_quiry1(
                商品.ID != 0 ? FormattableString.Invariant($@"update products set 
BarCode=N'{SqlText(商品.条码)}', 
UserCode=N'{SqlText(商品.编号)}', 
ProductName=N'{SqlText(商品.商品)}',
PricePurchase = {商品.成本},
UnitPrice = {商品.价格},
UnitPrice2 = {商品.价格2},
UnitPrice3 = {商品.价格3},
UnitPrice4 = {商品.价格4},
UnitPrice5 = {商品.价格5},
Tax ={商品.Tax},
Discount ={商品.折扣},
ProductName3=CONVERT(VARCHAR(10), GETDATE(), 23),
QuantityPerUnit={商品.QuantityPerUnit},
QuantityPerUnit2nd={商品.QuantityPerUnit2nd},
CategoryID={商品.CategoryID},
MarketingNO={商品.MarketingNO},
Picture=N'{SqlText(商品.图片)}',
StorageLocation=N'{SqlText(商品.StorageLocation)}'
Where ProductID={商品.ID}") :
FormattableString.Invariant($@"insert into products  
           (BarCode,UserCode,ProductName,PricePurchase,
            UnitPrice,UnitPrice2,UnitPrice3,UnitPrice4,UnitPrice5,Tax,
            Discount,ProductName3,QuantityPerUnit,QuantityPerUnit2nd,CategoryID,MarketingNO,Picture,StorageLocation  
          ) VALUES
           (N'{SqlText(商品.条码)}', 
            N'{SqlText(商品.编号)}', 
            N'{SqlText(商品.商品)}',
            {商品.成本},
            {商品.价格},
            {商品.价格2},
            {商品.价格3},
            {商品.价格4},
            {商品.价格5},
            {商品.Tax},
            {商品.折扣},
            CONVERT(VARCHAR(10), GETDATE(), 23),
            {商品.QuantityPerUnit},
            {商品.QuantityPerUnit2nd},
            {商品.CategoryID},
            {商品.MarketingNO},
            N'{SqlText(商品.图片)}' ,
            N'{SqlText(商品.StorageLocation)}' 
            ) select scope_identity()"));

            // After an insert, the numeric result is the new ProductID; it is stored on the model
            // so the image step below can target the row.
            if(商品.ID==0 && Tools.IsNumeric(查询))
            {
                商品.ID = int.Parse(查询);
            }
            // Image bytes are sent only when UpdateImage is set and bytes exist. They go as a
            // VarBinary parameter, so a new row gets its image in a second statement.
            if (商品.ID != 0 && 商品.UpdateImage && 商品.Image != null)
            {
                string sqlCommandText = $"update products set Image = @Content Where ProductID={商品.ID}";

                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(MsSQL.ConnectionString))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlCommandText, con))
                    {
                        cmd.Parameters.Add("@Content", System.Data.SqlDbType.VarBinary).Value = 商品.Image;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            调试.输出.Log($"商品更新:{查询}");
            return 查询;
        }
    }
}
