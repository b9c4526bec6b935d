/*
 * Builds and checks the app's database connections from the shared settings. Connection strings
 * come either from the settings or from Connector, and 测试连接Async checks one by opening it and
 * showing the result in an alert. fsql_dropbox wraps the device's SQLite connection in a FreeSql
 * instance, but only on iOS and Android. 初始化Nlog writes a default NLog configuration file, and 旧升级
 * runs the old database upgrade. Every settings value is read through the GlobalValue taken from
 * Startup.serviceProvider when the object is constructed.
 */
using DORVOLIO.vb;
using csApp;
using FreeSql;
using FreeSql.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DORVOLIO.Services
{
    public class DBConnectorApp : IDBConnector
    {
        #region GlobalValue
        /// <summary>
        /// Resolved once, when the object is built, so Startup.serviceProvider must already be
        /// built with GlobalValue registered; GetRequiredService throws otherwise.
        /// </summary>
        private GlobalValue 公共 { get; set; } = Startup.serviceProvider.GetRequiredService<GlobalValue>();
        #endregion
        private DbConnection myCreateConnection()
        {
            // Asks the platform ISQLite service for a connection to the database named by the
            // current DSID setting.
            return DependencyService.Get<ISQLite>().GetConnection2(公共.appSetting.DSID);
        }

        /// <summary>
        /// Only element 0, the connection string, is opened. On success the array is built again
        /// and returned. Any exception (bad string, unreachable server, login refused) shows its
        /// HResult and returns null, so callers must check for null.
        /// </summary>
        public async Task<string[]> 测试连接Async(string coreID, bool show_info = true)
        {
            try
            {
                using (var c = new SqlConnection(连接字符串2020(coreID)[0]))
                {
                    c.Open();
                    await Application.Current.MainPage.DisplayAlert("连接成功.", null, "确定");
                    return 连接字符串2020(coreID);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("连接错误 ", "错误代码 " + ex.HResult, "确定");
                return null;
            }
        }

        /// <summary>
        /// Returns a two-element pair: the connection string and the database name. A blank or
        /// whitespace coreID builds the string from settings; any other value is handed to
        /// Connector.建立连接字符串. Example: IsLocalDB true, IP "h", PORT 1433, DSID "d1" gives "Data
        /// Source=h\SQLEXPRESS,1433;Initial Catalog=d1;…" and "d1".
        /// </summary>
        public string[] 连接字符串2020(string coreID)
        {
            if (string.IsNullOrWhiteSpace(coreID))
            {
                // When IsLocalDB is false the server and port are fixed, and only the catalog
                // changes with DSID.
                var connstr = 公共.appSetting.IsLocalDB ? $"Data Source={公共.appSetting.IP}\\SQLEXPRESS,{公共.appSetting.PORT};Initial Catalog={公共.appSetting.DSID};Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_PASSWORD;Connect Timeout=30"
                    : $"Data Source=pos-server.example\\SQLEXPRESS,1200;Initial Catalog={公共.appSetting.DSID};Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_PASSWORD;Connect Timeout=30";
                return new string[] { connstr, 公共.appSetting.DSID };
            }
            else
            {
                return Connector.建立连接字符串(coreID);
            }
        }

        /// <summary>
        /// Writes the file only when it is missing, so an existing configuration is never
        /// overwritten. All levels go to the "all" log and Warn and above go to the warn log, and
        /// each file rolls over at 102400 bytes.
        /// </summary>
        public static void 初始化Nlog(string filename)
        {
            if (!File.Exists(filename))
            {
                File.WriteAllText(filename, @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<nlog xmlns=""http://www.nlog-project.org/schemas/NLog.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" >

  <targets>
    <!--xsi:type=""Console""表示将日志信息打印到控制台上-->
    <!--<target name=""logConsole"" xsi:type=""Console"" />-->
    <!--xsi:type表示日志的输出方式，File表示将日志写到文件中-->
    <!--每个日志文件大小的最大值（单位：字节），主日志文件超过大小超过该值时会将文件内容写入滚动日志并清空主日志文件内容-->
    <!--滚动日志文件上限数，滚动日志文件数达到上限新的文件内容会覆盖旧文件内容 -->
    <target xsi:type=""File"" name=""allfile"" fileName=""log/xamarin/nlog-all-${shortdate}.log"" layout=""${longdate}|${event-properties:item=EventId_Id}|${uppercase:${level}}|${logger}|${message} ${exception:format=tostring}"" archiveAboveSize=""102400"" archiveNumbering=""Rolling"" concurrentWrites=""true"" maxArchiveFiles=""10"" keepFileOpen=""false"" />
    <target xsi:type=""File"" name=""warnfile"" fileName=""log/xamarin/nlog-warn-${shortdate}.log"" layout=""${longdate}|${event-properties:item=EventId_Id}|${uppercase:${level}}|${logger}|${message} ${exception:format=tostring}"" archiveAboveSize=""102400"" archiveNumbering=""Rolling"" concurrentWrites=""true"" maxArchiveFiles=""100"" keepFileOpen=""false"" />
    <target xsi:type=""File"" name=""ownFile-web"" fileName=""log/xamarin/nlog-own-${shortdate}.log"" layout=""${longdate}|${event-properties:item=EventId_Id}|${uppercase:${level}}|${logger}|${message} ${exception:format=tostring}|url: ${aspnet-request-url}|action: ${aspnet-mvc-action}"" />
    <target xsi:type=""File"" name=""SQLExecuter"" fileName=""log/xamarin/nlog-SQLExecuter-${shortdate}.log"" layout=""${longdate}|${event-properties:item=EventId_Id}|${uppercase:${level}}|${logger}|${message} ${exception:format=tostring}|url: ${aspnet-request-url}|action: ${aspnet-mvc-action}"" />
    <!--通过数据库记录日志 -->
    <target name=""log_file"" xsi:type=""File"" fileName=""log/xamarin/${shortdate}---.log"" layout=""${longdate} | ${level:uppercase=false} | ${message} ${onexception:${exception:format=tostring} ${newline} ${stacktrace} ${newline}"" />
  </targets>
  <rules>
    <!--name指的是程序代码中logger对象的名字(默认是logger对象所在的命名空间名.类名)，writeTo的值是配置文件中target的名字-->
    <!--<logger name=""POS20.Program"" minlevel=""Debug"" writeTo=""logConsole""/>-->
    <!--All logs, including from Microsoft-->
    <logger name=""*"" minlevel=""Trace"" writeTo=""allfile"" />
    <logger name=""*"" minlevel=""Warn"" writeTo=""warnfile"" />
    <!--跳过所有级别的Microsoft组件的日志记录-->
    <logger name=""Microsoft.*"" maxlevel=""Info"" final=""true"" />
    <logger name=""POS20.Controllers.*"" minlevel=""Warn"" writeTo=""ownFile-web"" />
    <logger name=""CustomExceptionFilter"" minlevel=""Warn"" writeTo=""ownFile-web"" />
    <logger name=""SQLExecuter"" minlevel=""Warn"" writeTo=""SQLExecuter"" />
    <!--只通过数据库记录日志，如果给了name名字，cs里用日志记录的时候，取logger需要把name当做参数-->
    <logger name=""logfile"" writeTo=""log_file"" />
  </rules>
</nlog>");
            }
        }

        public IFreeSql fsql_dropbox()
        {
            // Any platform other than iOS or Android gets null, so callers must handle a missing
            // instance.
            var platform = Device.RuntimePlatform;
            if (platform != Device.iOS && platform != Device.Android)
                return null;
            // The factory lambda fetches a new SQLite connection for each use. Auto-sync makes
            // FreeSql create or alter tables to match the entity classes, and
            // UseNoneCommandParameter writes values into the SQL text instead of command
            // parameters.
            return new FreeSqlBuilder()
                 .UseConnectionFactory(DataType.Sqlite, () => DependencyService.Get<ISQLite>().GetConnection2(公共.appSetting.DSID), typeof(SqliteProvider<>))
                 .UseAutoSyncStructure(true)
                 .UseNoneCommandParameter(true)
                 .Build();
        }

        /// <summary>
        /// MsSQL is set up with the given string before updateDB runs. Returns "OK" or the
        /// exception message, never throwing, so callers compare the text.
        /// </summary>
        public string 旧升级(string connstr)
        {
            try
            {
                MsSQL.初始化(connstr);
                UpdateDB.updateDB();
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
