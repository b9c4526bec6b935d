/*
 * Runs the public search, the product list and product entry against 12 teas, 薯片 and 可乐 seeded
 * once in the shared database. Each test drives view models and pages inside AppStart.OnMainThread
 * and waits on their IsRefreshing or IsBusy flags, since searches and saves finish in the
 * background. Edit searches a barcode on the product list across all categories and opens its
 * entry page, and Product reads the saved row back from the database to check what the page
 * stored. Camera, scanner and dialog input come from environment variables and queued answers set
 * before the command runs, and each test clears what it set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using csApp.Views;
using DORVOLIO.Models;
using DORVOLIO.Services;
using DORVOLIO.ViewModels;
using Host;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static Tests.ClientTests;

namespace Tests
{
    /// <summary>Public search (查询), products (商品) and product entry, over 12 teas and two more products.</summary>
    [Collection("MsSQL")]
    public class ProductTests : IClassFixture<AppStart>
    {
        readonly AppStart start;

        public ProductTests(AppStart start)
        {
            this.start = start;
            // The fixture and database are shared by every test, so seeding happens only while
            // Products is empty.
            if (start.Query("SELECT ProductID FROM Products").Rows.Count > 0)
                return;
            start.LogIn();
            // 绿茶1-10 are 饮料 (category 1), 绿茶11-12 零食 (2); 薯片 is 零食, 可乐 饮料.
            for (int i = 1; i <= 12; i++)
                start.Exec("INSERT INTO Products (BarCode, UserCode, ProductName, UnitPrice, CategoryID) VALUES (@p0, @p1, @p2, 2, @p3)", $"69010{i:D2}", $"T{i:D2}", $"绿茶{i}", i <= 10 ? 1 : 2);
            start.Exec("INSERT INTO Products (BarCode, UserCode, ProductName, UnitPrice, CategoryID) VALUES ('6902001', 'C01', '薯片', 3, 2)");
            start.Exec("INSERT INTO Products (BarCode, UserCode, ProductName, UnitPrice, CategoryID) VALUES ('6902002', 'C02', '可乐', 2.5, 1)");
        }

        NavigationPage Nav => start.Nav;

        /// <summary>On 商品, searches the code in all categories and taps its row.</summary>
        ProductEntryPage Edit(string code)
        {
            var vm = (ProductsViewModel)start.Menu<ProductsPage>("商品").BindingContext;
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing));
            vm.SearchText = code;
            vm.PickerCategorySelectedIndex = 2; // 全部类别
            // The search must narrow to exactly one row so that row 0 is the product asked for.
            Assert.True(AppStart.Wait(() => vm.Items?.Count == 1 && !vm.IsRefreshing));
            Nav.CurrentPage.FindByName<ListView>("listViewProducts").NotifyRowTapped(0, null);
            // The barcode check makes sure the entry page shows the tapped product and not one
            // left open before.
            Assert.True(AppStart.Wait(() => Nav.CurrentPage is ProductEntryPage p && p.OneItem.条码 == code));
            return (ProductEntryPage)Nav.CurrentPage;
        }

        DataRow Product(string code) =>
            start.Query("SELECT ProductName, UserCode, UnitPrice, CategoryID, UnitsInStock FROM Products WHERE BarCode = @p0", code).Rows.Cast<DataRow>().Single();

        [Fact]
        public void Public_search_finds_the_text_and_adds_a_page_as_the_list_reaches_its_end() => AppStart.OnMainThread(() =>
        {
            var page = start.Menu<ProductsPublicPage>("查询");
            var data = (ProductsDataService)page.BindingContext;
            Assert.True(AppStart.Wait(() => !data.IsBusy));
            data.SearchText = "茶";
            // Ctrl记录 is the total match count, 12 teas, while the first load holds only 10 of them
            // and Ctrl后一页 says more remain.
            Assert.True(AppStart.Wait(() => !data.IsBusy && data.Ctrl记录 == 12));
            Assert.Equal(10, data.ItemListOb.Count(p => p.ProductName.Contains("茶")));
            Assert.True(data.Ctrl后一页);

            // Reaching the list's end loads the next page, which must bring exactly the 2 missing
            // teas with no repeats, going by the distinct barcodes.
            page.FindByName<CollectionView>("collectionViewItemsLayout").SendRemainingItemsThresholdReached();
            Assert.True(AppStart.Wait(() => data.ItemListOb.Count == 12));
            Assert.Equal(12, data.ItemListOb.Where(p => p.ProductName.Contains("茶")).Select(p => p.BarCode).Distinct().Count());
            Assert.False(data.Ctrl后一页);
        });

        [Fact]
        public void Products_page_narrows_the_text_by_category_and_searches_a_scanned_code() => AppStart.OnMainThread(() =>
        {
            var vm = (ProductsViewModel)start.Menu<ProductsPage>("商品").BindingContext;
            Assert.True(AppStart.Wait(() => !vm.IsRefreshing));
            vm.SearchText = "茶";
            vm.搜索Command.Execute(null);
            Assert.True(AppStart.Wait(() => vm.Items?.Count == 12 && !vm.IsRefreshing));
            // Picker index 1 is category 2, so only 绿茶11 and 绿茶12 of the 12 teas remain.
            vm.PickerCategorySelectedIndex = 1; // 零食
            Assert.True(AppStart.Wait(() => vm.Items.Count == 2 && !vm.IsRefreshing));
            Assert.Equal(new[] { "绿茶11", "绿茶12" }, vm.Items.Select(p => p.商品));

            // The scan command reads the code from STANDIN_SCAN; the finally clears it so other
            // tests do not scan it.
            Environment.SetEnvironmentVariable("STANDIN_SCAN", "6902001");
            try
            {
                vm.扫描条码按钮.Execute(null);
                Assert.True(AppStart.Wait(() => vm.SearchText == "6902001" && vm.Items.Count == 1 && !vm.IsRefreshing));
            }
            finally { Environment.SetEnvironmentVariable("STANDIN_SCAN", null); }
            Assert.Equal("薯片", vm.Items.Single().商品);
        });

        [Fact]
        public void A_new_product_and_an_edit_are_saved() => AppStart.OnMainThread(() =>
        {
            var vm = (ProductsViewModel)start.Menu<ProductsPage>("商品").BindingContext;
            vm.新加按钮.Execute(null);
            Assert.True(AppStart.Wait(() => Nav.CurrentPage is ProductEntryPage));
            var page = (ProductEntryPage)Nav.CurrentPage;
            Field(page, "商品").Text = "饼干";
            Field(page, "条码").Text = "6903001";
            Field(page, "编号").Text = "B01";
            // Prices are entered as text; 4.5 must come back as the number 4.5.
            Field(page, "价格").Text = "4.5";
            ((ProductEntryViewModel)page.BindingContext).类别 = 1; // 零食
            ((ProductEntryViewModel)page.BindingContext).保存Command.Execute(null);
            // Both conditions are needed: the list page returns on save, but the row may be
            // written after it.
            Assert.True(AppStart.Wait(() => Nav.CurrentPage is ProductsPage && start.Query("SELECT 1 FROM Products WHERE BarCode = '6903001'").Rows.Count == 1));
            var row = Product("6903001");
            // The view model's 类别 1 is stored as CategoryID 2, the category the seed calls 零食.
            Assert.Equal(("饼干", "B01", 4.5, 2), ((string)row["ProductName"], (string)row["UserCode"], Convert.ToDouble(row["UnitPrice"]), Convert.ToInt32(row["CategoryID"])));

            page = Edit("6903001");
            Field(page, "价格").Text = "5";
            ((ProductEntryViewModel)page.BindingContext).保存Command.Execute(null);
            Assert.True(AppStart.Wait(() => Convert.ToDouble(Product("6903001")["UnitPrice"]) == 5));
            // Changing only the price leaves the name as first saved.
            Assert.Equal("饼干", Product("6903001")["ProductName"]);
        });

        [Fact]
        public void A_photo_taken_is_kept_in_the_product_folder_and_the_dropbox_folder() => AppStart.OnMainThread(() =>
        {
            var page = Edit("6902002");
            var photo = Path.Combine(start.Dir, "camera.jpg");
            // Only the JPEG start and end markers around three bytes; the test compares bytes and
            // does not decode the image.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });
            Environment.SetEnvironmentVariable("STANDIN_PHOTO", photo);
            try
            {
                // The queued answer picks 拍照 in the dialog the photo command shows.
                HeadlessPlatform.Answers.Enqueue("拍照");
                ((ProductEntryViewModel)page.BindingContext).拍照Command.Execute(null);
                // The file is named by the product's user code: 6902002 was seeded as C02.
                var kept = Path.Combine(start.公共.FolderPathDSID, "Product", "C02.jpg");
                var cloud = Path.Combine(Environment.GetEnvironmentVariable("STANDIN_DROPBOX"), "APP", "apptest", "Product", "C02.jpg");
                Assert.True(AppStart.Wait(() => File.Exists(kept) && File.Exists(cloud)));
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(cloud));
                // The image loads the picture as often as it asks for it.
                var shown = ((ProductEntryViewModel)page.BindingContext).照片;
                Assert.Equal(File.ReadAllBytes(photo), AppStart.Load(shown));
                Assert.Equal(File.ReadAllBytes(photo), AppStart.Load(shown));
            }
            finally { Environment.SetEnvironmentVariable("STANDIN_PHOTO", null); }
        });

        [Fact]
        public void A_stock_count_sets_the_stock_through_a_closed_purchase_and_a_non_number_is_refused() => AppStart.OnMainThread(() =>
        {
            var alerts = new List<string>();
            // The list is both the subscriber and the lock, since alerts may arrive on another
            // thread while the waits read it.
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, "Xamarin.SendAlert", (p, a) => { lock (alerts) alerts.Add(a.Message); });
            try
            {
                var page = Edit("6902001");
                var vm = (ProductEntryViewModel)page.BindingContext;
                HeadlessPlatform.Answers.Enqueue("abc");
                vm.盘点Command.Execute(null);
                Assert.True(AppStart.Wait(() => alerts.Contains("盘点数量不合法")));
                // A refused count must leave no purchase behind.
                Assert.Empty(start.Query("SELECT PurchaseID FROM Purchases").Rows);

                // A count not confirmed changes nothing, and the page stays open for another.
                foreach (var answer in new[] { "7", "盘点", "取消" })
                    HeadlessPlatform.Answers.Enqueue(answer);
                vm.盘点Command.Execute(null);
                Assert.True(AppStart.Wait(() => alerts.Any(m => m.StartsWith("最终库存"))));
                // The pause gives an unwanted navigation time to happen before the same page is
                // checked.
                Thread.Sleep(200);
                Assert.Same(page, Nav.CurrentPage);
                Assert.Empty(start.Query("SELECT PurchaseID FROM Purchases").Rows);

                foreach (var answer in new[] { "7", "盘点", "确定" })
                    HeadlessPlatform.Answers.Enqueue(answer);
                vm.盘点Command.Execute(null);
                Assert.True(AppStart.Wait(() => alerts.Any(m => m.Contains("盘点成功"))));
                // The confirmed count becomes a purchase marked 仓库盘点 and already settled, which
                // sets the stock to the counted 7.
                Assert.Equal("已结账", start.Query("SELECT Status FROM Purchases WHERE OrderOnline = @p0", "仓库盘点").Rows.Cast<DataRow>().Single()[0]);
                Assert.Equal(7.0, Convert.ToDouble(Product("6902001")["UnitsInStock"]));
            }
            finally { MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, "Xamarin.SendAlert"); }
        });
    }
}
