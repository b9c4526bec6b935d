/*
 * Edits one supplier on a page whose binding context carries the supplier. On appearing, the page
 * loads the stored row for the bound SupplierID into Supplierinfo, or makes a new one when the ID
 * is 0 or no row is found. Supplierinfo holds the loaded state that the buttons compare against,
 * while the binding context holds the edits. The save buttons write the binding context back
 * through a FreeSql repository. The select path sends the supplier's ID and company name through
 * MessagingCenter and then pops the page.
 */
using DORVOLIO.Core;
using DORVOLIO.Models.Entity;
using DORVOLIO.Services;
using csApp.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;

namespace csApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierEntryPage : ContentPage
    {
        /// <summary>
        /// The supplier as read from the database when the page appeared, or a new one; a
        /// SupplierID of 0 marks a supplier not yet stored.
        /// </summary>
        private DORVOLIO.Models.Entity.Suppliers Supplierinfo;
        private readonly GlobalValue 公共 = Startup.serviceProvider.GetRequiredService<GlobalValue>();
        private readonly IPos 全局Pos = Startup.serviceProvider.GetRequiredService<IPos>();
        /// <summary>
        /// Database handle taken from the same GlobalValue service as 公共; every read and write on
        /// this page goes through it.
        /// </summary>
        private IFreeSql _fsql = Startup.serviceProvider.GetRequiredService<GlobalValue>().fsql;
        public SupplierEntryPage()
        {
            InitializeComponent();
            // btnSave and btnSave2 share one handler, which tells them apart by sender.
            btnSelect.Clicked += 选择按钮点击;
            btnSave.Clicked += 保存按钮点击;
            btnSave2.Clicked += 保存按钮点击;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // handle the tap
                CameraButton_Clicked();

            };
            // Tapping the photo opens the view, take or pick menu; the handler is async void, so
            // the tap does not wait for it.
            PhotoImage.GestureRecognizers.Add(tap);
            btnBarcodescan.Clicked += btnBarcodescan_Clicked;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The bound object must cast to SuppliersLite here and to Suppliers in the other
            // handlers.
            int SupplierID = ((SuppliersLite)this.BindingContext).SupplierID;
            if (SupplierID == 0)
            {
                Supplierinfo = new Suppliers();
            }
            else
            {
                // ToOneAsync yields null when no row matches; the supplier is then taken as new.
                var info = await _fsql.Select<Suppliers>().Where(a => a.SupplierID == SupplierID).ToOneAsync();
                Supplierinfo = info ?? new Suppliers();
            }
            // A supplier not yet stored relabels both buttons; 保存按钮点击 checks that label on btnSave
            // to decide whether to leave the page.
            if (Supplierinfo.SupplierID == 0)
            {
                btnSelect.Text = "保存并返回";
                btnSave.Text = "保存并返回";
            }
        }

        /// <summary>
        /// There are three cases. A new supplier is saved and the page returns. An existing one
        /// that Equals reports as different from the bound edits prompts a question, and the page
        /// returns whether or not the user saves. An unchanged one returns at once.
        /// </summary>
        private async void 选择按钮点击(object sender, EventArgs e)
        {
            if (Supplierinfo.SupplierID == 0)
            {
                保存供应商();
            }
            else if (!Supplierinfo.Equals((Suppliers)BindingContext))
            {
                if (await DisplayAlert("供应商资料已经改变,是否保存?", null, "确定", "取消"))
                {
                    保存供应商();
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

        /// <summary>
        /// btnSave2 always passes false, so it saves and stays on the page.
        /// </summary>
        private void 保存按钮点击(object sender, EventArgs e)
        {
            // Only the toolbar's button can say 保存并返回 (a new supplier); it returns too.
            保存供应商(sender == btnSave && btnSave.Text == "保存并返回");
        }
        /// <summary>
        /// Saves the bound edits, not Supplierinfo, so Supplierinfo keeps the values read on
        /// appearing. With 返回 true, it then broadcasts the selection and pops the page.
        /// </summary>
        private async void 保存供应商(bool 返回 = true)
        {
            // Inserts when the key is new and updates otherwise, as SuppliersViewModel saves one.
            await _fsql.GetRepository<Suppliers>().InsertOrUpdateAsync((Suppliers)BindingContext);
            if (返回)
            {
                await 选择并返回();
            }
        }
        /// <summary>
        /// Vibrates, sends the SelectSupplier message with a two-element array of the ID as text
        /// and the company name (for example {"12", name} for supplier 12), then leaves the page.
        /// </summary>
        private async Task 选择并返回()
        {
            App.震动();
            MessagingCenter
                .Send<SupplierEntryPage, string[]>(this, Models.常量.MsgType.SelectSupplier.ToString(), new string[] { ((Suppliers)BindingContext).SupplierID.ToString(), ((Suppliers)BindingContext).CompanyName });
            await Navigation.PopAsync();
        }
        private async void btnBarcodescan_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Uses the rear camera, no auto-rotation and the slower TryHarder decoding,
                // limited to the four listed formats.
                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true,
                    PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.EAN_8, ZXing.BarcodeFormat.EAN_13 }
                };
                var overlay = new ZXingDefaultOverlay
                {
                    TopText = "请扫描条码",
                    BottomText = "请对准红线,支持格式\r\nCode128,PDF417,QR,EAN8,EAN13."
                };

                var QRScanner = new ZXingScannerPage(options, overlay);

                // The scanner is pushed first and the result handler attached afterwards; scanning
                // stops on the first result so later frames do not fire the handler again.
                await Navigation.PushModalAsync(QRScanner);
                // Subscribe to the event that is called after a barcode was detected.
                QRScanner.OnScanResult += (result) =>
                {
                    App.震动();
                    // Stop the Scanner
                    QRScanner.IsScanning = false;
                    // Pop the page and show the result
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopModalAsync(true);

                        // The scanned text is upper-cased and trimmed before it fills vipcard, so
                        // " ab12 " becomes "AB12".
                        vipcard.Text= result.Text.ToUpper().Trim();
                    });
                };
            }
            catch (Exception ex)
            {
                // Errors while building or pushing the scanner are shown with the exception text.
                await DisplayAlert("ERROR", "Opening ZXing Failed: " + ex, "OK");
            }
        }
        /// <summary>
        /// Returns early without camera support, and requests camera and storage permission if
        /// either is missing. Every option, even viewing, needs both permissions; if one is denied,
        /// the app settings are opened instead.
        /// </summary>
        private async void CameraButton_Clicked()
        {
            Stream photoStream;
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("没摄像头怎么破", "也许你的摄像头飘走了?", "Ok");
                return;
            }
            //检查权限
            PermissionStatus storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            PermissionStatus cameraStatus = (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera));
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });  //iOS还需要设置NSCameraUsageDescription
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // Any answer other than the first two, including one from dismissing the sheet,
                // takes the album branch.
                var tackPicAns = await DisplayActionSheet("选择图片", null, null, "查看", "拍照", "从相册选择");  //提示选取图片源

                if (tackPicAns == "查看")
                {
                    // Viewing with no photo yet does nothing.
                    if (PhotoImage.Source != null)
                    {
                        await Navigation.PushAsync(new PhotoDetailPage { BindingContext = PhotoImage.Source });
                    }
                }
                else if (tackPicAns == "拍照")
                {
                    // Takes a small, 50% quality photo from the rear camera, with cropping
                    // allowed; it is also saved to the album under DORTATRA.
                    var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        Directory = "DORTATRA",
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 50,
                        AllowCropping = true,
                        RotateImage = true
                    });
                    if (photo == null)  //photo如果为空，说明上次拍照未成功
                        return;
                    // The picture is read once and the media file disposed; the factory may run
                    // more than once, so each call gets a new stream over the picture's bytes.
                    byte[] 图像;
                    using (photoStream = photo.GetStream())
                        图像 = DORVOLIO.Core.Tools.StreamToBytes(photoStream);
                    photo.Dispose();
                    PhotoImage.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(图像);
                    });
                }
                else
                {
                    // Same size and quality as a taken photo; the bytes are copied out and the
                    // file disposed in the same way.
                    var pickPhotoAns = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 50,
                        RotateImage = true
                    });
                    if (pickPhotoAns == null)  //photo如果为空，说明上次拍照未成功
                        return;
                    byte[] 图像;
                    using (photoStream = pickPhotoAns.GetStream())
                        图像 = DORVOLIO.Core.Tools.StreamToBytes(photoStream);
                    pickPhotoAns.Dispose();
                    PhotoImage.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(图像);
                    });
                }
            }
            else
            {
                await DisplayAlert("相机权限被拒绝", "好像拍照出了点儿问题.", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A null Parent means the page has been detached, so the binding context is released
            // then.
            if (Parent == null)
            {
                DisposeBindingContext();
            }
        }
        /// <summary>
        /// Clears the binding context, then broadcasts 注销 from this page to any subscribers.
        /// </summary>
        protected void DisposeBindingContext()
        {
            BindingContext = null;
            MessagingCenter.Send(this, Models.常量.MsgType.注销.ToString());
        }
    }
}
