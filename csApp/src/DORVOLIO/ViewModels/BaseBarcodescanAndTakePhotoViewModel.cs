/*
 * Gives derived view models a barcode-scan command and a picture command, each reporting through a
 * bindable property and an event. Scanning uses ZXing, limited to Code 128, QR, EAN-8 and EAN-13.
 * On UWP it pushes a modal scanner page and delivers the text later from a callback; elsewhere it
 * awaits MobileBarcodeScanner. For pictures, 拍照 picks a source through action sheets and returns a
 * stream: a file dialog on WPF, otherwise camera or gallery after camera and permission checks.
 * 拍照A turns that stream into 照片Stream, 照片 and PictureEvent, and the private sinCamara flag, once
 * set, changes later 拍照 calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using ZXing.Mobile;
using csApp;
using ZXing.Net.Mobile.Forms;
using DORVOLIO;
using DORVOLIO.Services;
using DORVOLIO.Core;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;

namespace DORVOLIO.ViewModels
{
    public class BaseBarcodescanAndTakePhotoViewModel : BaseViewModel
    {
        #region 变量
        private string _扫描结果;
        public ICommand 扫描条码按钮 { get; }
        /// <summary>
        /// Last scan text, set by 扫描条码A after each await and by the UWP scan callback; virtual so
        /// subclasses can react to each value.
        /// </summary>
        public virtual string 扫描结果
        {
            get => _扫描结果;
            set
            {
                SetProperty(ref _扫描结果, value);
            }
        }
        /// <summary>
        /// 位图
        /// </summary>
        private ImageSource _照片;
        public ICommand 拍照按钮 { get; }
        /// <summary>
        /// Bindable image of the last picture, set by 拍照A.
        /// </summary>
        public virtual ImageSource 照片
        {
            get => _照片;
            set
            {
                SetProperty(ref _照片, value);
            }
        }
        private MediaFile _照片file;
        /// <summary>
        /// Last MediaFile from the camera or gallery; 拍照 calls Dispose on it right after opening
        /// its stream, and the WPF path leaves it unchanged.
        /// </summary>
        public virtual MediaFile 照片file
        {
            get => _照片file;
            set
            {
                SetProperty(ref _照片file, value);
            }
        }
        private FileInfo _照片file2;
        /// <summary>
        /// Set only on the WPF path, to the file chosen in the file dialog.
        /// </summary>
        public virtual FileInfo 照片file2
        {
            get => _照片file2;
            set
            {
                SetProperty(ref _照片file2, value);
            }
        }
        private Stream _照片Stream;

        /// <summary>
        /// Set by 拍照A to a MemoryStream at position 0; a reader that consumes it moves that
        /// position for every later reader of this property.
        /// </summary>
        public virtual Stream 照片Stream
        {
            get { return _照片Stream; }
            set
            {
                SetProperty(ref _照片Stream, value);
            }
        }
        #endregion 变量

        #region Event 扫描
        public delegate void BarcodeHandler(string status);
        /// <summary>
        /// Raised by 扫描条码A with whatever 扫描条码 returned, including "" on cancel or error, and on UWP
        /// also by the scan callback with the scanned text.
        /// </summary>
        public event BarcodeHandler BarcodeEvent;
        protected void OnBarcodeEventLog(string message)
        {
            BarcodeEvent?.Invoke(message);
        }
        #endregion Event 扫描

        #region 照片Event
        public delegate void PictureHandler(Stream photoStream, ImageSource 照片);

        /// <summary>
        /// Raised only by 拍照A, and only when 拍照 returned a stream.
        /// </summary>
        public event PictureHandler PictureEvent;
        protected void OnPictureEvent(Stream photoStream, ImageSource 照片)
        {
            PictureEvent?.Invoke(photoStream, 照片);
        }

        #endregion 照片Event

        /// <summary>
        /// Set to true when the camera check fails and the user picks 查看 or 从相册选择; it is never
        /// reset, so later calls skip that check and leave 拍照 out of the action sheet.
        /// </summary>
        private bool sinCamara { get; set; }

        #region 构造函数
        /// <summary>
        /// 拍照按钮 calls 拍照A with its defaults, so the 查看 option is never offered through this command
        /// and pictures are limited to 1000 px at quality 75.
        /// </summary>
        public BaseBarcodescanAndTakePhotoViewModel()
        {
            this.扫描条码按钮 = new Command(() => { this.扫描条码A(); });
            this.拍照按钮 = new Command(() => { this.拍照A(); });
        }
        #endregion 构造函数

        #region 方法
        private async void 扫描条码A()
        {
            // On UWP 扫描条码 returns "" as soon as the scanner page is pushed, so this first raises
            // BarcodeEvent with "", and the callback raises it again with the text.
            扫描结果 = await 扫描条码();
            OnBarcodeEventLog(扫描结果);
        }
        /// <summary>
        /// Returns the trimmed barcode text. Returns an empty string when the scan is cancelled or
        /// throws, and always on UWP, where the text is written to 扫描结果 and raised as BarcodeEvent
        /// later from the scan callback.
        /// </summary>
        public async Task<string> 扫描条码()
        {
            ZXingScannerPage QRScanner;
            try
            {
                // Only the four listed formats are decoded, TryHarder spends more time per frame
                // on decoding, and the front camera is not used.
                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = true,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true,
                    PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.CODE_128, ZXing.BarcodeFormat.QR_CODE, ZXing.BarcodeFormat.EAN_8, ZXing.BarcodeFormat.EAN_13 }
                };
                if (Device.RuntimePlatform == Device.UWP)
                {
                    var overlay = new ZXingDefaultOverlay
                    {
                        TopText = "请扫描条码",
                        BottomText = "请对准红线,支持格式\r\nCode128,QR,EAN8,EAN13.",
                        ShowFlashButton = true
                    };
                    QRScanner = new ZXingScannerPage(options, overlay);
                    // The page is pushed before OnScanResult is attached, and the method then
                    // falls through to return "" without waiting for a scan.
                    await Application.Current.MainPage.Navigation.PushModalAsync(QRScanner);
                    QRScanner.OnScanResult += (result) =>
                    {
                        App.震动();
                        // Stops scanning so no further results arrive while the page is being
                        // closed.
                        QRScanner.IsScanning = false;
                        // The pop and the property change run on the main thread, since the scan
                        // callback may come from another thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The pop is not awaited, so 扫描结果 is set and BarcodeEvent raised while
                            // the page may still be closing.
                            Application.Current.MainPage.Navigation.PopModalAsync();
                            扫描结果 = result.Text.Trim();
                            OnBarcodeEventLog(扫描结果);
                        });
                    };
                }
                else
                {
                    MobileBarcodeScanner Scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    Scanner.TopText = "请扫描条码.距离保持在20cm左右,条码对准红线,";
                    Scanner.BottomText = "支持格式 : Code128,QR,EAN8,EAN13.\r\n" + (Device.RuntimePlatform == Device.Android ? "全面屏手机向右滑屏取消扫码" : "");
                    Scanner.FlashButtonText = "开灯";
                    Scanner.CameraUnsupportedMessage = "您的摄像头太神奇，我们还不会使用";
                    Scanner.CancelButtonText = "取消";
                    Scanner.Torch(true);
                    // Waits until a code is read or the scan is cancelled; a null result on cancel
                    // falls through to return "".
                    var result = await Scanner.Scan(options);
                    if (result != null)
                    {
                        return result.Text.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the scanner is shown with the exception text, then ""
                // is returned.
                await Application.Current.MainPage.DisplayAlert("ERROR", "Opening ZXing Failed: " + ex, "OK");
            }
            return "";
        }
        /// <summary>
        /// By default the longest side is 1000 px at compression quality 75. The picture is read
        /// once; 照片Stream, each load of the image and PictureEvent get their own stream over it.
        /// </summary>
        public async void 拍照A(bool 原始图像存在 = false, int 图像大小 = 1000, int 压缩率 = 75)
        {

            Stream stream = await 拍照(原始图像存在, 图像大小, 压缩率);
            // Null covers cancel, 查看, missing permission and no file chosen; 照片, 照片Stream and
            // PictureEvent are then left untouched.
            if (stream == null) return;
            byte[] 图像;
            // Reads the whole picture into memory and disposes the source stream.
            using (stream) 图像 = Tools.StreamToBytes(stream);
            照片Stream = new MemoryStream(图像);
            照片 = ImageSource.FromStream(() =>
            {
                return new MemoryStream(图像);
            });
            OnPictureEvent(new MemoryStream(图像), 照片);

        }
        /// <summary>
        /// Returns a stream over the chosen picture, or null for every other outcome; 图像大小 and 压缩率
        /// reach the camera and gallery pickers but are not used on WPF.
        /// </summary>
        public async Task<Stream> 拍照(bool 原始图像存在 = false, int 图像大小 = 1000, int 压缩率 = 75)
        {
            // On WPF, 取消 returns null, 查看 calls 查看图片 and returns null, and any other answer opens
            // the file dialog.
            if (Device.RuntimePlatform == Device.WPF)
            {
                string action = await Application.Current.MainPage.DisplayActionSheet("选择图片", "取消", 原始图像存在 ? "查看" : null, "从相册选择");
                if (action == "取消") return null;
                else if (action == "查看") 查看图片();
                else
                {
                    // Gets a file path from the platform ITools service, or null when none is
                    // chosen.
                    var ms = DependencyService.Get<ITools>().openFileDialog();
                    if (ms == null)
                    {
                        return null;
                    }
                    照片file2 = new System.IO.FileInfo(ms);
                    return CoreTools.FileToStream(ms);
                }
                return null;
            }

            // Skipped once sinCamara is set, so this sheet appears only until the user picks 查看 or
            // 从相册选择 in it.
            if (sinCamara == false)
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    string action = await Application.Current.MainPage.DisplayActionSheet("没检测到摄像机或者无权限", "取消", "打开权限", 原始图像存在 ? "查看" : null, "从相册选择");
                    if (action == "取消") return null;
                    else if (action == "查看") { sinCamara = true; 查看图片(); return null; }
                    else if (action == "打开权限")
                    {
                        // Only opens the settings and returns null; the user must start again
                        // after changing them.
                        CrossPermissions.Current.OpenAppSettings();
                        return null;
                    }
                    else
                    {
                        // This gallery path returns before any permission check, unlike the one
                        // below.
                        sinCamara = true;
                        var file = await 选择图片(图像大小, 压缩率);
                        if (file == null)
                        {
                            return null;
                        }
                        照片file = file;
                        Stream stream = file.GetStream();
                        file.Dispose();//因为刚方法不能使用using,使用强制去使用垃圾回收机制
                        return stream;
                    }

                }
            }

            // If either storage or camera is not granted, both are requested together and the
            // statuses are read back from the result.
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            // Both permissions are required even for the gallery option.
            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // 拍照 is left out once sinCamara is set, and 查看 is shown only when 原始图像存在 is true.
                string action = await Application.Current.MainPage.DisplayActionSheet("选择图片", "取消", 原始图像存在 ? "查看" : null, sinCamara ? null : "拍照", "从相册选择");
                if (action == "取消") return null;
                else if (action == "查看") 查看图片();
                else if (action == "拍照")
                {
                    var file = await 摄像头拍照(图像大小, 压缩率);
                    if (file == null)
                    {
                        return null;
                    }
                    照片file = file;
                    Stream stream = file.GetStream();
                    file.Dispose();//因为刚方法不能使用using,使用强制去使用垃圾回收机制
                    return stream;
                }
                else
                {
                    // Any answer other than 取消, 查看 or 拍照 picks from the gallery.
                    var file = await 选择图片(图像大小, 压缩率);
                    if (file == null)
                    {
                        return null;
                    }
                    照片file = file;
                    Stream stream = file.GetStream();
                    file.Dispose();//因为刚方法不能使用using,使用强制去使用垃圾回收机制
                    return stream;
                }
            }
            else
            {
                // Reached when a permission is still not granted after the request; the user is
                // told and sent to app settings, and null is returned.
                await Application.Current.MainPage.DisplayAlert("相机权限被拒绝", "打开设置一下权限吧!", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            return null;
        }

        /// <summary>
        /// Gallery pick scaled so its longer side is at most 图像大小: with the default 1000, a
        /// 4000×3000 photo comes back as 1000×750, compressed at 压缩率.
        /// </summary>
        private async Task<MediaFile> 选择图片(int 图像大小 = 1000, int 压缩率 = 75)
        {
            return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                MaxWidthHeight = 图像大小,
                PhotoSize = PhotoSize.MaxWidthHeight,
                CompressionQuality = 压缩率,
                RotateImage = true
            });
        }
        //摄像头拍照
        private async Task<MediaFile> 摄像头拍照(int 图像大小 = 1000, int 压缩率 = 75)
        {
            // Rear-camera shot saved to the album under the DSAPP directory, with cropping allowed
            // and the same size and quality limits as 选择图片.
            return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                SaveToAlbum = true,
                Directory = "DSAPP",
                DefaultCamera = CameraDevice.Rear,
                MaxWidthHeight = 图像大小,
                PhotoSize = PhotoSize.MaxWidthHeight,
                CompressionQuality = 压缩率,
                AllowCropping = true,
                RotateImage = true
            });
        }

        /// <summary>
        /// Called, without being awaited, when the user picks 查看; does nothing unless a subclass
        /// overrides it.
        /// </summary>
        public virtual async void 查看图片(){ }
        #endregion 方法
    }
}
