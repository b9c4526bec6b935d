/*
 * Exercises the data layer directly against an in-process SQL Server started on a free port, with
 * one fresh database per test class fixture. DataDb starts the server in a temp folder, connects
 * through MsSQL.初始化 and offers Exec for rows no service writes. Each test class constructor calls
 * 初始化 again because the connection state is static and shared with other classes in the MsSQL
 * collection. Tests cover products, photos, stock, categories, clients, orders with totals and
 * checkout, reports, ticket printing, login and database upgrade, often comparing several fields
 * at once as tuples.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using System.Threading;
using DORVOLIO;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.vb;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data layer keeps its connection, login and session in statics, so every test that uses
    /// them runs in this collection, one at a time.
    /// </summary>
    [CollectionDefinition("MsSQL")]
    public class MsSQLCollection { }

    /// <summary>
    /// The SQL Server stand-in in-process on a free port, with a fresh database, connected as the
    /// app connects (MsSQL.初始化 with the app's connection string form).
    /// </summary>
    public sealed class DataDb : IDisposable
    {
        readonly SqlServerStandIn.Server server;
        /// <summary>
        /// The GUID gives every fixture its own folder, which Dispose deletes.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "DataTests-" + Guid.NewGuid().ToString("N"));
        public string ConnectionString { get; }
        public string Version { get; }

        public DataDb()
        {
            // Port 0 is passed in, and the real port is read from server.Port after Start when the
            // connection string is built.
            server = new SqlServerStandIn.Server(0, Dir);
            server.Start();
            ConnectionString = $"Data Source=127.0.0.1\\SQLEXPRESS,{server.Port};Initial Catalog=POS;Persist Security Info=True;MultipleActiveResultSets=true;User ID=sa;Password=YOUR_PASSWORD;Connect Timeout=30";
            Version = MsSQL.初始化(ConnectionString, true);
        }

        /// <summary>Test data that no service writes, with its values as parameters.</summary>
        public void Exec(string sql, params object[] values)
        {
            using var con = new SqlConnection(ConnectionString);
            using var cmd = new SqlCommand(sql, con);
            // Values are bound in order as @p0, @p1, and so on. AddWithValue takes the SQL type
            // from the CLR value, so a DateTime argument binds as a date.
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            con.Open();
            cmd.ExecuteNonQuery();
        }

        /// <summary>Runs the step with the process in a culture whose decimal mark is a comma.</summary>
        public static void InSpanish(Action step)
        {
            var saved = CultureInfo.CurrentCulture;
            // In es-ES, 2.5 formats as "2,5", so any step run here checks that values survive a
            // culture whose decimal mark is a comma.
            CultureInfo.CurrentCulture = new CultureInfo("es-ES");
            // The culture comes back even when the step throws, so a failing test does not change
            // the culture of later ones.
            try { step(); } finally { CultureInfo.CurrentCulture = saved; }
        }

        public static Products Product(string barcode, string name, double price) =>
            new Products { 条码 = barcode, 编号 = barcode, 商品 = name, 价格 = price, QuantityPerUnit = 1, QuantityPerUnit2nd = 1 };

        public void Dispose()
        {
            server.Stop();
            // Pooled connections to the stopped server are dropped. An IOException while deleting
            // the folder is ignored, so teardown never fails the run.
            SqlConnection.ClearAllPools();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    [Collection("MsSQL")]
    public class DataProductTests : IClassFixture<DataDb>
    {
        readonly DataDb db;
        /// <summary>
        /// xUnit builds a new class instance for each test, so 初始化 runs again before every test in
        /// this class.
        /// </summary>
        public DataProductTests(DataDb db) { this.db = db; MsSQL.初始化(db.ConnectionString, true); }

        [Fact]
        public void ProductAddSearchAndUpdateWithImage() => DataDb.InSpanish(() =>
        {
            var p = DataDb.Product("8410001", "Té verde 绿茶", 2.5);
            p.CategoryID = 3;
            p.成本 = 1.75;
            // The call returns the new ID as text and also sets p.ID, and both are checked.
            Assert.True(int.Parse(商品.添加或更新(p)) > 0);
            Assert.True(p.ID > 0);

            var found = 商品.查询("绿茶", false).Single();
            Assert.Equal((p.ID, "8410001", 2.5, 1.75, 3), (found.ID, found.条码, found.价格, found.成本, found.CategoryID));
            Assert.Null(found.Image);

            p.价格 = 3.25;
            p.Image = new byte[] { 0xFF, 0xD8, 0, 1, 2 };
            // UpdateImage is set together with Image, and the later read has to return those exact
            // bytes.
            p.UpdateImage = true;
            商品.添加或更新(p);
            found = 商品.查询("8410001", true).Single();
            Assert.Equal(3.25, found.价格);
            Assert.Equal(p.Image, found.Image);
        });

        [Fact]
        public void PhotoCacheDownloadsOnlyNamedPictures()
        {
            // Binding a listener to port 0 and stopping it frees a port for the HttpListener.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var requested = new List<string>();
            using var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var ctx = await http.GetContextAsync();
                    lock (requested) requested.Add(ctx.Request.Url.AbsolutePath);
                    // Every request gets the same two-byte body, and its path is recorded for the
                    // check below.
                    ctx.Response.Close(new byte[] { 0xFF, 0xD8 }, false);
                }
            });
            // F1 has Picture 'old' and F2 has 'p1'. The expected requests show that only 'p1' is
            // fetched.
            db.Exec("insert into Products (BarCode, ProductName, Picture) values (N'F1', N'Sin foto', N'old'); insert into Products (BarCode, ProductName, Picture) values (N'F2', N'Con foto', N'p1')");
            DORVOLIO.vb.Login.Session.PhotoServer = $"http://127.0.0.1:{port}";
            string folder = Directory.CreateDirectory(Path.Combine(db.Dir, "fotos")).FullName;

            商品.获取商品图片(0, false, folder);
            // The request list must be exactly one request for /p1.jpg.
            Assert.Equal(new[] { "/p1.jpg" }, requested);
            Assert.True(File.Exists(Path.Combine(folder, "p1.jpg")));
        }

        [Fact]
        public void SearchByBarcodeAndByName()
        {
            商品.添加或更新(DataDb.Product("7701", "Leche entera", 1));
            商品.添加或更新(DataDb.Product("7702", "Leche desnatada", 1));
            商品.添加或更新(DataDb.Product("7703", "Pan's bread", 1));

            Assert.Equal("Leche desnatada", 商品.查询("7702", false).Single().商品);
            // The lower-case word finds both Leche products, in barcode order, and not the bread.
            Assert.Equal(new[] { "7701", "7702" }, 商品.查询("leche", false).Select(x => x.条码));
            // The apostrophe in the search text must still find the single matching product.
            Assert.Equal("7703", 商品.查询("Pan's", false).Single().条码);
            // The order's product search: the same words, narrowed by a condition after " and".
            Assert.Equal("7702", 销售.查询商品("desnat", 0, true, false, " and Products.UnitPrice>0").Single().条码);
        }

        [Fact]
        public void PurchaseChangesStockOnce()
        {
            商品.添加或更新(DataDb.Product("5501", "Arroz", 1.2));
            int id = PurchaseOld.NewPucharse("仓库盘点", 1, "", "");
            Assert.True(id > 0);
            PurchaseOld.SavePucharseDetails(id.ToString(), "5501", 7, 0, 0);
            PurchaseOld.FinPurchase(id, 0);
            // FinPurchase runs twice on purpose. A stock of 7, not 14, shows the second call adds
            // nothing.
            PurchaseOld.FinPurchase(id, 0);
            Assert.Equal(7f, 商品.查询("5501", false).Single().库存);
        }

        [Fact]
        public void Categories()
        {
            db.Exec("insert into Categories (CategoryName) values (@p0); insert into Categories (CategoryName) values (@p1)", "饮料", "Frutas");
            // Categories come back in the order they were inserted.
            Assert.Equal(new[] { "饮料", "Frutas" }, 其他.类别查询().Select(c => c.类别));
        }
    }

    [Collection("MsSQL")]
    public class DataClientTests : IClassFixture<DataDb>
    {
        /// <summary>
        /// No field is kept. The constructor only points the static connection at this fixture's
        /// database.
        /// </summary>
        public DataClientTests(DataDb db) { MsSQL.初始化(db.ConnectionString, true); }

        [Fact]
        public void ClientAddSearchAndUpdate()
        {
            var c = new Clients { 客户名称 = "Ana O'Neill", 电话 = "600111222", 价格方式 = 2, VIP卡号 = "VIP9" };
            客户.添加或更新(c);
            Assert.True(c.ID > 0);
            // Search by part of the name with an apostrophe, then by the VIP card number, finds
            // the same client.
            Assert.Equal(c.ID, 客户.查询("O'Neill").Single().ID);
            Assert.Equal(2, 客户.查询("VIP9").Single().价格方式);

            c.电话 = "699000000";
            c.Picture = new byte[] { 1, 2, 3 };
            c.UpdateImage = true;
            客户.添加或更新(c);
            // The three-argument 查询 is called with the ID as text and true, and must return only
            // the updated client.
            var found = 客户.查询("", c.ID.ToString(), true).Single();
            Assert.Equal("699000000", found.电话);
            Assert.Equal(c.Picture, found.Picture);
        }
    }

    [Collection("MsSQL")]
    public class DataOrderTests : IClassFixture<DataDb>
    {
        readonly DataDb db;
        public DataOrderTests(DataDb db)
        {
            this.db = db;
            MsSQL.初始化(db.ConnectionString, true);
            // The constructor runs for every test, so the two products are added only when the
            // fixture's database does not yet have A1.
            if (商品.查询("A1", false).Count == 0)
            {
                商品.添加或更新(DataDb.Product("A1", "苹果", 10));
                商品.添加或更新(DataDb.Product("B2", "Pera", 5));
            }
        }

        /// <summary>Lines as the order page adds them, then as the checkout page settles it.</summary>
        Order OrderWithLines()
        {
            Order order = 销售.新建单据();
            string id = order.OrderID.ToString();
            // The second A1 call replaces the quantity 2 with 3, so the lines are 3×10 = 30 and
            // 1×5 less 10% = 4.5, which totals 34.5.
            销售.商品下单(id, 2, "A1", 10);
            销售.商品下单(id, 3, "A1", 10);       // the same line, new quantity
            销售.商品下单(id, 1, "B2", 5, "10");  // 10% off
            return order;
        }

        [Fact]
        public void NewOrderLinesTotalsCheckoutAndRemark()
        {
            Order order = OrderWithLines();
            Assert.Equal("服务中", order.状态);
            Assert.Equal(34.5, 销售.单据合计(order.OrderID.ToString(), order).合计);
            var foot = 报表.单据票脚(order.OrderID).Single();
            // The footer quantity 4 is 3 A1 plus 1 B2.
            Assert.Equal((4f, 34.5), (foot.数量, foot.合计));

            // Settling with a named payment leaves 已收 34.5 and 未收 0. The query below reads that
            // payment's column as 34.5 and Cash as 0.
            OrdersOld.FinOrders(order.OrderID, true, true, "VISA", "VISA.", 2, "", false);
            Order settled = 销售.单据头(order.OrderID);
            Assert.Equal(("已结账", 34.5, 34.5, 0.0), (settled.状态, settled.合计, settled.已收, settled.未收));
            Assert.Equal("34.5|0", MsSQL.SQL_quiry1($"select cast(VISA as nvarchar(max)) + '|' + cast(Cash as nvarchar(max)) from Orders where OrderID={order.OrderID}"));

            OrdersOld.ReplaceRemark(order.OrderID.ToString(), "Entregar a las 5", "", "");
            Assert.Equal("Entregar a las 5", 销售.单据头(order.OrderID).备注);
        }

        [Fact]
        public void FractionalPriceLineIsUpdatedInPlace() => DataDb.InSpanish(() =>
        {
            Order order = 销售.新建单据();
            string id = order.OrderID.ToString();
            销售.商品下单(id, 2, "A1", 10.5);
            销售.商品下单(id, 3, "A1", 10.5);
            // 31.5 is 3×10.5, not 5×10.5, so a fractional price still updates the existing line in
            // the comma culture. Quantity 0 then brings the total to 0.
            Assert.Equal(31.5, 销售.单据合计(id, order).合计);
            销售.商品下单(id, 0, "A1", 10.5);
            Assert.Equal(0, 销售.单据合计(id, order).合计);
        });

        [Fact]
        public void DebtReceivesNothing()
        {
            Order order = OrderWithLines();
            // Empty payment arguments leave the order settled with nothing received, so 未收 is the
            // full 34.5.
            OrdersOld.FinOrders(order.OrderID, true, true, "", "", 2, "", false);
            Order settled = 销售.单据头(order.OrderID);
            Assert.Equal(("已结账", 0.0, 34.5), (settled.状态, settled.已收, settled.未收));
        }

        [Fact]
        public void Reports()
        {
            Order cash = OrderWithLines(), debt = OrderWithLines();
            OrdersOld.FinOrders(cash.OrderID, true, true, "Cash", "Dinero.", 2, "", false);
            OrdersOld.FinOrders(debt.OrderID, true, true, "", "", 2, "", false);
            // The fixture database also holds orders from other tests, so most reports below are
            // narrowed to these two orders.
            string 只此两单 = $" and Orders.OrderID in ({cash.OrderID},{debt.OrderID})";
            DateTime today = DateTime.Today;

            Assert.Equal(new[] { cash.OrderID, debt.OrderID }, 报表.日报表(today, today, 只此两单).Select(o => o.OrderID).OrderBy(i => i));
            var day = 报表.月报表(today, today, 只此两单).Single();
            // 营业额 69 is 2×34.5. The cash order gives 已收 and 现金 34.5, and the debt order gives 未收
            // 34.5.
            Assert.Equal((today.ToString("yyyy-MM-dd"), 69.0, 34.5, 34.5, 34.5), (day.日期, day.营业额, day.已收, day.未收, day.现金));
            var total = 报表.日报表合计(today, today, 只此两单).Single();
            Assert.Equal((69.0, 34.5, 34.5), (total.合计, total.已收, total.未收));
            // The year report keys months as year-month with no zero padding. The check uses >=
            // because it is not narrowed to these orders.
            Assert.Contains(报表.年报表(new DateTime(today.Year, 1, 1), today), m => m.日期 == $"{today.Year}-{today.Month}" && m.营业额 >= 69);
            // Top sales: each product's own lines, 10 a unit for 苹果 and 5 less 10% for Pera.
            var top = 报表.销售排行(today, today);
            Assert.Equal(2, top.Count);
            // The expected unit price is 10 for 苹果 and 5 less 10%, or 4.5, for Pera. The amounts
            // are compared to 6 decimal places.
            Assert.All(top, r => Assert.Equal((r.商品 == "苹果" ? 10 : 4.5) * r.销售量, r.金额, 6));

            // The day runs to 23:59:59: an order late in the evening counts on its own day only.
            db.Exec("update Orders set OrderDate=@p0 where OrderID=@p1", new DateTime(2024, 2, 29, 23, 59, 30), cash.OrderID);
            // The order moved to 23:59:30 must be the only one on that day and must not show up on
            // the next day.
            Assert.Single(报表.日报表(new DateTime(2024, 2, 29), new DateTime(2024, 2, 29)));
            Assert.Empty(报表.日报表(new DateTime(2024, 3, 1), new DateTime(2024, 3, 1)));
        }

        [Fact]
        public void PrintTicketToThePrinter()
        {
            string file = Path.Combine(db.Dir, "receipts.bin");
            // The printer object writes the bytes it receives into the file. Port 0 lets it pick
            // its own port, read back through printer.Port.
            using var printer = new ReceiptPrinterStandIn.ReceiptPrinter(file, 0);
            db.Exec("insert into Config (UserID, Password, EmployeName, PrinterIP) values (N'caja', N'1', N'Caja', @p0)", "127.0.0.1:" + printer.Port);
            // Logging in as the Config row with PrinterIP set is what points PrintTicket at this
            // printer.
            Assert.True(DORVOLIO.Login.ChkLoginOneUser("caja", "1", db.ConnectionString));
            Order order = OrderWithLines();
            OrdersOld.FinOrders(order.OrderID, false, true, "", "", 2, "", false); // totals it, as the app does after each line

            PrintTicket.print("", order.OrderID.ToString(), "");
            // Polls for up to 100×50 ms, about 5 seconds, until any bytes have arrived.
            for (int i = 0; i < 100 && printer.Received == 0; i++) Thread.Sleep(50);

            byte[] ticket = File.ReadAllBytes(file);
            // On .NET Core the GB18030 code page is only available after this provider is
            // registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string text = Encoding.GetEncoding("GB18030").GetString(ticket);
            Assert.StartsWith("\x1B@", text);
            Assert.Contains("苹果", text);
            // The total is printed with two decimals.
            Assert.Contains("合计: 34.50", text);
            Assert.EndsWith("\x1DVB\0", text);
        }
    }

    [Collection("MsSQL")]
    public class DataLoginTests : IClassFixture<DataDb>
    {
        readonly DataDb db;
        public DataLoginTests(DataDb db) { this.db = db; MsSQL.初始化(db.ConnectionString, true); }

        [Fact]
        public void LoginGoodAndBadPassword()
        {
            // Config and ReportDay set to 1 must read back as true, and GodMode, which is not set,
            // as false.
            db.Exec("insert into Config (UserID, Password, EmployeName, PhotoServer, Config, ReportDay, SupplierID) values (N'ana', N'secreto', N'Ana', N'http://fotos/', 1, 1, 4)");

            Assert.True(DORVOLIO.Login.ChkLoginOneUser("ana", "secreto", db.ConnectionString));
            Assert.Equal((true, true, false, "Ana"), (AuthoritysOld.Config, AuthoritysOld.ReportDay, AuthoritysOld.GodMode, AuthoritysOld.EmployeName));
            Assert.Equal(("http://fotos/", 4), (DORVOLIO.vb.Login.Session.PhotoServer, DORVOLIO.vb.Login.Session.SupplierID));

            // A password that differs only in case is refused, ErrMsg is filled, and the Config
            // right from the earlier good login is cleared.
            Assert.False(DORVOLIO.Login.ChkLoginOneUser("ana", "Secreto", db.ConnectionString));
            Assert.NotEqual("", DORVOLIO.Login.ErrMsg);
            Assert.False(AuthoritysOld.Config);
            Assert.False(DORVOLIO.Login.ChkLoginOneUser("nadie", "secreto", db.ConnectionString));
        }

        [Fact]
        public void StartAndUpgrade()
        {
            Assert.False(string.IsNullOrEmpty(db.Version));
            // An unreachable port with a one-second timeout makes 初始化 return null.
            Assert.Null(MsSQL.初始化("Data Source=127.0.0.1,1;Initial Catalog=POS;User ID=sa;Password=x;Connect Timeout=1"));
            // Connects to the fixture database again after the failed attempt.
            MsSQL.初始化(db.ConnectionString);

            db.Exec("drop table SaleLog");
            // SaleLog is dropped first, so logging to it and reading it back shows that updateDB
            // recreated the table.
            UpdateDB.updateDB();
            OrdersOld.Set_log_sale(0, "APP登录", 9999, "", "");
            Assert.Equal("APP登录", MsSQL.SQL_quiry1("select Remark from SaleLog"));
        }
    }
}
