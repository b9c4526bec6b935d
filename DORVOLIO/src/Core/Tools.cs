using System;
using System.Globalization;
using System.IO;

namespace DORVOLIO.Core
{
    public class Tools
    {
        /// <summary>
        /// True when Convert.ToDateTime reads the text (current culture).
        /// </summary>
        public static bool IsDate(string 值)
        {
            return DateTime.TryParse(值, out _);
        }

        /// <summary>
        /// True when double.Parse reads the text as a finite number (current culture).
        /// </summary>
        public static bool IsNumeric(string 值)
        {
            return double.TryParse(值, out double d) && double.IsFinite(d);
        }

        /// <summary>
        /// With 整数 true, only whole numbers pass.
        /// </summary>
        public static bool IsNumeric(string 值, bool 整数)
        {
            return 整数 ? long.TryParse(值, out _) : IsNumeric(值);
        }

        /// <summary>
        /// yyyyMMdd: the one date text that SQL Server reads alike under every language and
        /// DATEFORMAT.
        /// </summary>
        public static string ConvDate(DateTime 日期)
        {
            return 日期.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static void BytesToFile(byte[] 数据, string 文件)
        {
            File.WriteAllBytes(文件, 数据);
        }

        public static byte[] StreamToBytes(Stream 流)
        {
            using (var ms = new MemoryStream())
            {
                if (流.CanSeek) 流.Position = 0;
                流.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class CoreTools
    {
        public static bool IsNumeric(string 值)
        {
            return Tools.IsNumeric(值);
        }

        /// <summary>
        /// The file's bytes in a MemoryStream, so the file is not held open.
        /// </summary>
        public static Stream FileToStream(string 文件)
        {
            return new MemoryStream(File.ReadAllBytes(文件));
        }
    }
}

namespace DORVOLIO.调试
{
    public class 输出
    {
        public static void Log(string 信息)
        {
            Console.WriteLine(信息);
        }
    }
}
