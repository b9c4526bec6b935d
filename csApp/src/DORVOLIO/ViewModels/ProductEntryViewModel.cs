/*
 * Edits one product: its category as a picker index, a stock count, a photo, and saving. Each
 * action first checks 公共.用户权限.Sale_Product_Customer and does nothing without it. 保存 stores
 * OneItem, sends EditProduct with it and pops the page. A stock count stores the product and asks
 * for a number and whether to set or add it. It then books the difference on a new purchase,
 * settles that purchase and calls 保存. A taken photo is copied to 编号.jpg under the Product
 * subfolder, and a sync is then started for that file.
 */
using DORVOLIO.Models;
using DORVOLIO.Services;
using csApp.Models;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using MsgType = csApp.Models.常量.MsgType;

namespace DORVOLIO.ViewModels
{
    public class ProductEntryViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        public Products OneItem { get; set; }

        public INavigation Navigation { get; set; }
        public ICommand 盘点Command { get; }

        public ICommand 拍照Command { get; }

        public ICommand 更多Command { get; }

        public ICommand 保存Command { get; }

        public string[] 状态List { get; }

        private int _类别;
        /// <summary>
        /// Index into 公共.类别IDlist, -1 when the product's CategoryID is not in it; 保存 then keeps
        /// CategoryID unchanged.
        /// </summary>
        public int 类别
        {
            get { return _类别; }
            set
            {
                SetProperty(ref _类别, value);
            }
        }

        private async void 保存()
        {
            if (!公共.用户权限.Sale_Product_Customer)
                return;
            if (类别 != -1)
            {
                OneItem.CategoryID = 公共.类别IDlist[类别];
            }
            await 全局Pos.商品添加或更新Async(OneItem);
            // Subscribers receive the updated OneItem itself.
            MessagingCenter.Send(this, MsgType.EditProduct.ToString(), OneItem);
            await Navigation.PopAsync();
        }

        public string 子目录 { get; } = "Product";

        public ProductEntryViewModel(Products oneItem, INavigation navigation)
        {
            Navigation = navigation;
            Title = "商品详情";
            OneItem = oneItem;
            状态List = MarketingNO.状态List;
            类别 = 公共.类别IDlist.IndexOf(OneItem.CategoryID);

            盘点Command = new Command(() => 盘点());
            更多Command = new Command(() => 更多());
            保存Command = new Command(() => 保存());
            

            拍照Command = new Command(() =>
            {
                if (!公共.用户权限.Sale_Product_Customer)
                    return;
                // 拍照A is told whether a photo for this 编号 already exists.
                string photo = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.编号 + ".jpg");
                拍照A(File.Exists(photo));
            }
           );
        }

        private async void 更多()
        {
            if (!公共.用户权限.Sale_Product_Customer)
                return;
            // The last button is "更改图像" only on WPF and an empty text elsewhere; it is the one
            // choice acted on here.
            var result = await Application.Current.MainPage.DisplayActionSheet("更多...", "取消", null, "蓝牙打印", "移库", "库位出入记录", "经营历程", "出入库信息", "最后使用的库位",
                Device.RuntimePlatform == Device.WPF ? "更改图像" : ""
                );
            switch (result)
            {
                case "更改图像":
                    拍照A(false);
                    break;
                default:
                    break;
            }
        }

        private async void 盘点()
        {
            if (!公共.用户权限.Sale_Product_Customer)
                return;
            // Label used in the messages; it becomes "追加" in add mode.
            string strPanDian = "盘点";
            // Keeps the stock from before the count for the result message.
            float oldstock = OneItem.库存;
            float stock = OneItem.库存;
            // The prompt is prefilled with the current stock; a cancelled or non-numeric entry
            // stops with an alert before anything is stored.
            var newStock = await Application.Current.MainPage.DisplayPromptAsync("盘点库存", null, "OK", "Cancel", OneItem.库存.ToString("N0"), -1, Keyboard.Numeric);
            if(!DORVOLIO.Core.Tools.IsNumeric(newStock))
            {
                await Application.Current.MainPage.DisplayAlert("提醒", "盘点数量不合法", "确定");
                return;
            }

            // Stored first, so the count's purchase finds the product; the page stays open.
            await 全局Pos.商品添加或更新Async(OneItem);

            //直接盘点 还是 叠加作为盘点值
            var result_ = await Application.Current.MainPage.DisplayActionSheet($"确认盘点库存为指定数量({newStock})? \r\n(原始库存:{OneItem.库存:N0})", "取消", null, $"盘点", $"追加 ( + {newStock} = {OneItem.库存 + float.Parse(newStock)  })", "取消");
            // Matched on the first two characters, so the add button's long label still hits "追加";
            // e.g. stock 10 and entry 5 give 5 for 盘点, 15 for 追加, and 10 on cancel.
            switch (result_?.Substring(0, 2))
            {
                case "盘点":
                    stock = float.Parse(newStock);
                    break;
                case "追加":   
                    stock += float.Parse(newStock);
                    strPanDian = "追加";
                    break;
                default:
                    break;
            }

            // Reached also after 取消, with both values equal, so confirming then books a difference
            // of 0.
            var result = await Application.Current.MainPage.DisplayAlert("提醒", $"最终库存({stock}),原始库存({OneItem.库存})", "确定", "取消");
            if (result == true)
            {
                //仓库物品盘点，新入库和叠加，暂行方案
                //仓库物品盘点，覆盖有初始库存的入库单
                //不考虑出库存的情况，因为用户交互未明确。
                string oPriceStr = "";
                // The difference goes on the purchase, e.g. 10 to 5 gives -5 and 10 to 15 gives
                // +5; it is truncated to int below.
                float 库存差 = stock - OneItem.库存;
                // OneItem holds the new stock from here on, also when creating the purchase fails
                // and 保存 is not called.
                OneItem.库存 = stock;

                string ID仓库 = "";
                int SupplierID = 1;
                {
                    //Purchase
                    int New_PurcharseID = await 全局Pos.进货新建单号("仓库盘点", SupplierID, ID仓库, oPriceStr);
                    //创建进货单号失败时
                    if (New_PurcharseID == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("提醒", $"创建仓库盘点失败，请重试！", "确定");
                    }
                    else
                    {
                        // The stock difference is the quantity, with 0 and 0 for the remaining two
                        // values.
                        await 全局Pos.进货单下单(New_PurcharseID.ToString(), OneItem.条码, (int)库存差, 0, 0);

                        //	进行结账步骤，以便更新仓库存
                        await 全局Pos.进货单据结账(New_PurcharseID, true);

                        string msg = $"仓库{stock} {strPanDian}成功: 条码: {OneItem.条码} 库存: {oldstock} 盘点: {OneItem.库存}";

                        OneItem.库存 = stock;
                        await Application.Current.MainPage.DisplayAlert($"{strPanDian}成功", msg, "确定");
                        // Saved and closed once the count is done.
                        保存();
                    }
                }

            }

        }

        string _扫描结果;
        public override string 扫描结果
        {
            get { return _扫描结果; }
            set
            {
                SetProperty(ref _扫描结果, value);
                // The scan is only broadcast; this view model runs no search itself.
                MessagingCenter.Send(this, MsgType.扫描结果.ToString(), 扫描结果);
            }
        }

        ImageSource _照片;
        public override ImageSource 照片
        {
            get { return _照片; }
            set
            {
                SetProperty(ref _照片, value);
                // A null photo is not broadcast; on WPF the base's file and stream are stored and
                // synced at once.
                if (照片 != null)
                {
                    MessagingCenter.Send(this, MsgType.拍照结果.ToString(), 照片);

                    if (Device.RuntimePlatform == Device.WPF)
                    {
                        保存并同步WPF(照片file2, 照片Stream);
                    }
                }
            }
        }

        Plugin.Media.Abstractions.MediaFile _照片file;
        public override Plugin.Media.Abstractions.MediaFile 照片file
        {
            get { return _照片file; }
            set
            {
                SetProperty(ref _照片file, value);
                // 保存并同步 returns at once for a null file.
                保存并同步(照片file);
            }
        }

        public override async void 查看图片()
        {
            string photo = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.编号 + ".jpg");
            if (File.Exists(photo))
            {
                var ms = new MemoryStream();
                using (var fs = new FileStream(photo, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                }
                ms.Position = 0;
                var source = ImageSource.FromStream(() => new MemoryStream(ms.ToArray()));
                await Navigation.PushAsync(new PhotoDetailPage()
                {
                    BindingContext = source
                });

            }
        }

        /// <summary>
        /// Creates the Product folder if needed and overwrites 编号.jpg with the taken image. 图片
        /// points at the media path until the copy completes, then at the stored file. That file is
        /// then handed to SyncDropBox with the app folder, DSID, subfolder, "/APP", an Android flag
        /// and the registered fsql_dropbox.
        /// </summary>
        private async void 保存并同步(Plugin.Media.Abstractions.MediaFile file)
        {
            if (file == null)
                return;
            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }
            OneItem.图片 = file.Path;
            // The media stream is disposed when the method ends.
            using var stream = file.GetStream();
            string photo = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.编号 + ".jpg");

            using (var fs = new FileStream(photo, FileMode.Create))
            {
                await stream.CopyToAsync(fs);
            }
            OneItem.图片 = photo;
            FileInfo fi = new FileInfo(photo);

            SyncDropBox sy = new SyncDropBox();
            sy.StartSyncDropBox(公共.FolderPath,
                公共.appSetting.DSID,
                子目录,
                "/APP", 
                Device.RuntimePlatform == Device.Android,
                fi, 
                csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox);
        }

        /// <summary>
        /// Same steps as 保存并同步 for WPF; the copy starts at PhotoStream's current position.
        /// </summary>
        private async void 保存并同步WPF(FileInfo file, Stream PhotoStream)
        {
            if (file == null)
                return;
            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }
            OneItem.图片 = file.FullName;
            string photo = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.编号 + ".jpg");
            using (var fs = new FileStream(photo, FileMode.Create))
            {
                await PhotoStream.CopyToAsync(fs);
            }
            OneItem.图片 = photo;
            FileInfo fi = new FileInfo(photo);

            SyncDropBox sy = new SyncDropBox();
            sy.StartSyncDropBox(公共.FolderPath,
                公共.appSetting.DSID,
                子目录,
                "/APP", Device.RuntimePlatform == Device.Android,
                fi, csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql_dropbox);
        }
    }
}
