/*
 * Edits one client and returns it to the page that opened it. The constructor keeps a clone of the
 * client, so 选择 can tell whether anything changed. 保存 writes through 全局Pos, and on success 选择并返回
 * broadcasts SelectClient with the ID and name and pops the page. Photos go to
 * <FolderPathDSID>/Client/<ID>.jpg through 保存并同步 or 保存并同步WPF, both of which skip a client without
 * an ID and then start a Dropbox sync of that file. 查看图片 opens the same path.
 */
using DORVOLIO.Models;
using csApp;
using csApp.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using DORVOLIO.Core;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class ClientEntryViewModel : BaseBarcodescanAndTakePhotoViewModel
    {
        private DORVOLIO.Models.Clients OneItemClone;
        public DORVOLIO.Models.Clients OneItem { get; set; }
        public INavigation Navigation { get; set; }
        public bool 拍照Btn { get; private set; }

        public string 保存BtnText { get; set; }
        public string 子目录 { get; } = "Client";

        public ICommand 保存Command { get; }
        public ICommand 选择Command { get; }
        public ICommand 拍照Command { get; }

        public ClientEntryViewModel(DORVOLIO.Models.Clients oneItem, INavigation navigation)
        {
            Navigation = navigation;
            Title = "客户详情";
            OneItem = oneItem;
            // The clone is the baseline for the change test in 选择 and is taken only here.
            OneItemClone = oneItem.Clone();
            if (OneItem.ID == 0)
            {//新记录
                保存BtnText = "保存并返回";
            }




            保存Command = new Command(( ) =>
            {
                保存();
            }
                        );

            选择Command = new Command(( ) =>
            {
                选择();
            }
                        );

            拍照Command = new Command(( ) =>
            {
                if (!公共.用户权限.Sale_Product_Customer )
                {
                    return;
                }
                string photo1 = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.ID.ToString() + ".jpg");
                // 拍照A is told whether a photo file already exists for this ID; for a new client
                // with ID 0, the path checked is Client/0.jpg.
                拍照A(File.Exists(photo1), 400, 50);
            }
                        );

            // True only on WPF and only when the user holds the Sale_Product_Customer right, which
            // 拍照Command checks again.
            拍照Btn = Device.RuntimePlatform == Device.WPF && 公共.用户权限.Sale_Product_Customer;

        }

        async private void 选择( )
        {

            // A new record has nothing to compare against, so selecting it means saving it; 保存
            // returns to the caller on success.
            if (OneItem.ID == 0)
            {
                保存();
            }
            else
            {
                // Uses Clients.Equals to compare the edited object with the clone. Declining the
                // save still selects the client and leaves the edits on OneItem without writing
                // them.
                if (!OneItem.Equals(OneItemClone))
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("客户资料已经改变,是否保存?", null, "确定", "取消"))
                    {
                        保存();
                    }
                    else
                    {
                        await 选择并返回();
                    }
                }
                else
                {
                    await 选择并返回();
                }
            }
        }

        async private void 保存( )
        {
            // Captured before the await, because the save can give OneItem an ID, after which the
            // record no longer looks new.
            bool 新客户 = OneItem.ID == 0;
            string 添加结果 = await 全局Pos.客户添加或更新Async(OneItem);
            // A photo taken before the first save is stored under the ID the save gave.
            if (新客户 && OneItem.ID != 0 && 照片Stream != null) 保存并同步WPF(new FileInfo(Path.Combine(公共.FolderPathDSID, 子目录, OneItem.ID + ".jpg")), 照片Stream);
            // There are three outcomes. A new record with a numeric result, e.g. "57", takes ID 57
            // and returns. A record that already has an ID returns whatever the result was. A new
            // record with a non-numeric result stays open with an alert and a vibration.
            if (OneItem.ID == 0 && CoreTools.IsNumeric(添加结果))
            {
                OneItem.ID = int.Parse(添加结果);
                await 选择并返回();
            }
            else
            {
                if (OneItem.ID != 0)
                {
                    await 选择并返回();
                }
                else
                {//远程保存失败
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("数据保存失败,请重试.", null, "确定");
                    App.震动();
                }
            }

        }

        async private Task 选择并返回( )
        {
            App.震动();
            // Subscribers get the ID and name as two strings, e.g. {"57", name}. The handlers are
            // invoked before the pop, while this page is still on the stack.
            MessagingCenter.Send(this, csApp.Models.常量.MsgType.SelectClient.ToString(), new string[] { OneItem.ID.ToString(), OneItem.客户名称 });
            await Navigation.PopAsync();
        }




        private string _扫描结果;
        public override string 扫描结果
        {
            get { return _扫描结果; }
            set
            {
                // Only a changed scan result is copied into the VIP card number, so rescanning the
                // same code leaves a manual edit alone.
                if (SetProperty(ref _扫描结果, value))
                {
                    OneItem.VIP卡号 = 扫描结果;
                }
            }
        }

        private ImageSource _照片;
        private Plugin.Media.Abstractions.MediaFile _照片file;

        public override ImageSource 照片
        {
            get { return _照片; }
            set
            {
                SetProperty(ref _照片, value);
                if (照片 == null)
                {
                    return;
                }
                MessagingCenter.Send(this, csApp.Models.常量.MsgType.拍照结果.ToString(), 照片);
                // On WPF the image is saved here from the inherited 照片Stream; the 照片file setter
                // saves from a MediaFile instead.
                if (Device.RuntimePlatform == Device.WPF)
                {
                    保存并同步WPF(照片file2, 照片Stream);
                }
            }
        }

        public override Plugin.Media.Abstractions.MediaFile 照片file
        {
            get { return _照片file; }
            set
            {
                SetProperty(ref _照片file, value);
                // Every assignment goes to 保存并同步, including null, which that method ignores.
                保存并同步(照片file);
            }
        }

        public async override void 查看图片( )
        {
            string photo1 = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.ID.ToString() + ".jpg");
            if (File.Exists(photo1))
            {
                var memoryStream = new MemoryStream();

                using (FileStream fileStream = new FileStream(photo1, FileMode.Open, FileAccess.Read))
                {
                    fileStream.CopyTo(memoryStream);
                }

                //必须设置   因为为了主UI线程不卡, 所以使用了异步框架，所以必须设置索引位置为最开始
                memoryStream.Position = 0;
                // The factory hands out a new stream over a copy of the bytes on each call, so the
                // image can be loaded more than once.
                var imageSource = ImageSource.FromStream(( ) => new MemoryStream(memoryStream.ToArray()));
                await Navigation.PushAsync(new PhotoDetailPage() { BindingContext = imageSource });
            }
        }

        async private void 保存并同步(Plugin.Media.Abstractions.MediaFile file)
        {
            // A new client (ID 0) has no file name yet; its photo is stored once it is saved.
            if (file == null || OneItem.ID == 0)
            {
                return;
            }

            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }
            using var stream = file.GetStream();
            string photo1 = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.ID.ToString() + ".jpg");
            // FileMode.Create overwrites any earlier photo of the same client.
            using var fileStream = new FileStream(photo1, FileMode.Create);
            await stream.CopyToAsync(fileStream);
            fileStream.Close();

            FileInfo file1 = new FileInfo(photo1);
            var sync = new DORVOLIO.Services.SyncDropBox();
            // Only the file just written is passed on for syncing, under the Client subdirectory
            // and the /APP path; the call is not awaited.
            sync.StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP",
                Device.RuntimePlatform == Device.Android, file1, Startup.serviceProvider.GetRequiredService<DORVOLIO.Services.GlobalValue>().fsql_dropbox);
        }

        /// <summary>
        /// 仅WPF使用, and for the photo of a new client once it is saved
        /// </summary>
        /// <param name="file"></param>
        async private void 保存并同步WPF(FileInfo file, Stream PhotoStream)
        {
            // The file argument is only checked for null. The target path is rebuilt from
            // OneItem.ID, and the bytes are copied from PhotoStream's current position.
            if (file == null || OneItem.ID == 0)
            {
                return;
            }

            if (!Directory.Exists(Path.Combine(公共.FolderPathDSID, 子目录)))
            {
                Directory.CreateDirectory(Path.Combine(公共.FolderPathDSID, 子目录));
            }

            string photo1 = Path.Combine(公共.FolderPathDSID, 子目录, OneItem.ID.ToString() + ".jpg");
            var fileStream = new FileStream(photo1, FileMode.Create);
            await PhotoStream.CopyToAsync(fileStream);
            fileStream.Close();

            FileInfo file1 = new FileInfo(photo1);
            var sync = new DORVOLIO.Services.SyncDropBox();
            sync.StartSyncDropBox(公共.FolderPath, 公共.appSetting.DSID, 子目录, "/APP",
                Device.RuntimePlatform == Device.Android, file1, Startup.serviceProvider.GetRequiredService<DORVOLIO.Services.GlobalValue>().fsql_dropbox);
        }
    }
}
