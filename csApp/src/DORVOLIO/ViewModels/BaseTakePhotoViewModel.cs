/*
 * Gives derived view models one command that fills 照片 with a picture from the camera or gallery.
 * 拍照 returns null on WPF and when no usable camera is found. Otherwise it checks and requests
 * camera and storage permissions, offers camera or gallery at the Medium preset and quality 80,
 * and returns the picture's stream. 拍照A reads that stream into bytes and builds 照片 from them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;

namespace DORVOLIO.ViewModels
{
    public class BaseTakePhotoViewModel : BaseViewModel
    {
        #region 变量
        /// <summary>
        /// 位图
        /// </summary>
        private ImageSource _照片;
        public ICommand 拍照按钮 { get; }
        public ImageSource 照片
        {
            get => _照片;
            set
            {
                SetProperty(ref _照片, value);
            }
        }
        #endregion 变量
        #region 构造函数
        public BaseTakePhotoViewModel()
        {
            拍照按钮 = new Command(() => { 拍照A(); });
        }
        #endregion 构造函数

        #region 方法
        /// <summary>
        /// 照片 is replaced even when 拍照 returns null, with a source whose factory yields null.
        /// </summary>
        private async void 拍照A()
        {
            Stream pickedImage = await 拍照();
            byte[] 图像 = pickedImage == null ? null : DORVOLIO.Core.Tools.StreamToBytes(pickedImage);
            // The picture is read once, so each load of the image gets its own stream over it.
            照片 = ImageSource.FromStream(() => 图像 == null ? null : new MemoryStream(图像));
        }

        public async Task<Stream> 拍照()
        {
            // WPF gets no picture from this class.
            if (Device.RuntimePlatform == Device.WPF) return null;
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                // The alert's answer is not read: app settings are opened and null is returned
                // whichever button is pressed.
                await Application.Current.MainPage.DisplayAlert("没检测到摄像机或者无权限", "去开一下权限，或者只使用图库。", "打开权限", "只使用图库");
                CrossPermissions.Current.OpenAppSettings();
                return null;
            }
            // If either permission is not granted, both are requested together and the new
            // statuses are read back.
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cameraStatus = results[Permission.Camera];
                storageStatus = results[Permission.Storage];
            }

            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // The sheet has no cancel button; any answer other than 拍照 goes to the gallery.
                string action = await Application.Current.MainPage.DisplayActionSheet("选择图片", null, null, "拍照", "从相册选择");
                if (action == "拍照")
                {
                    // Saved to the album under DSAPP, rear camera, cropping allowed; sized by the
                    // Medium preset at quality 80 rather than by a pixel limit.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        Directory = "DSAPP",
                        DefaultCamera = CameraDevice.Rear,
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 80,
                        AllowCropping = true,
                        RotateImage = true
                    });
                    {
                        if (file == null) { return null; }
                        Stream stream = file.GetStream();
                        file.Dispose();//因为刚方法不能使用using,使用强制去使用垃圾回收机制
                        return stream;
                    }
                }
                else
                {
                    // Gallery pick with the same Medium preset and quality 80; a null file means
                    // nothing was chosen.
                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 80,
                        RotateImage = true
                    });
                    {
                        if (file == null) { return null; }
                        Stream stream = file.GetStream();
                        file.Dispose();//因为刚方法不能使用using,使用强制去使用垃圾回收机制
                        return stream;
                    }
                }
            }
            else
            {
                // Reached when a permission is still not granted after the request; the user is
                // sent to app settings.
                await Application.Current.MainPage.DisplayAlert("相机权限被拒绝", "打开设置一下权限吧!", "OK");
                CrossPermissions.Current.OpenAppSettings();
            }
            return null;
        }
        #endregion 方法
    }
}
