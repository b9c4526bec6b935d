/*
 * Checks and requests the camera, location and gallery permissions, and drives two device demos.
 * The constructor creates the three commands and then starts 检查权限 without awaiting it, so 当前权限
 * fills in after construction returns. 开权限 requests all three permissions, rechecks them through
 * the same 检查权限, and opens the app settings if any is still refused. 打开电筒 toggles the flashlight,
 * and SpeakMultiple speaks three phrases while IsBusy2 is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    public class CheckPermissionViewModel : BaseViewModel
    {
        public List<string> Items { get; set; }
        /// <summary>
        /// 检查权限 writes these flags, and 开权限 reads them to decide whether the settings page is
        /// needed.
        /// </summary>
        public csApp.Models.APP权限 当前权限 { get; set; }
        public ICommand OpenWebCommand { get; }
        public ICommand OpenFlashlight { get; }
        public ICommand Text2Speech { get; }
        public Plugin.Media.Abstractions.IMedia iMedia { get; set; }

        public CheckPermissionViewModel( )
        {
            Title = "权限检查";

            OpenWebCommand = new Command(( ) =>
            {
                开权限();
            }
            );

            OpenFlashlight = new Command(( ) =>
             {
                 打开电筒();
             }
            );

            Text2Speech = new Command(( ) =>
             {
                 SpeakMultiple();
             }
           );

            当前权限 = new csApp.Models.APP权限();
            检查权限();
        }


        async private Task 检查权限( )
        {
            // On WPF nothing is read, so 当前权限 keeps the values it was created with, and 开权限
            // compares those.
            if (Device.RuntimePlatform != Device.WPF)
            {
                iMedia = Plugin.Media.CrossMedia.Current;
                当前权限.相机可用 = Plugin.Media.CrossMedia.Current.IsCameraAvailable;
                当前权限.相机 = (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera)) == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
                当前权限.定位 = (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location)) == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
                // The gallery flag uses the Storage permission on Android and the Photos
                // permission elsewhere. 开权限 requests the same pair, so its recheck reads the
                // permission it asked for.
                if (Device.RuntimePlatform == Device.Android)
                {
                    当前权限.图库 = (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage)) == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
                }
                else
                {
                    当前权限.图库 = (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Photos)) == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
                }
            }
        }


        async private void 开权限( )
        {
            await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Location, Device.RuntimePlatform == Device.Android ? Plugin.Permissions.Abstractions.Permission.Storage : Plugin.Permissions.Abstractions.Permission.Photos);
            await 检查权限();
            // If any of the three is refused, for example camera and location granted but storage
            // denied, the app settings page opens so it can be granted by hand.
            if (!当前权限.相机 || !当前权限.定位 || !当前权限.图库)
            {
                Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
            }
        }

        public bool FlashlightTurnOn { get; set; }

        async private void 打开电筒( )
        {
            try
            {
                // The flag flips before the platform call, so it records the requested state, and
                // the next tap asks for the opposite.
                FlashlightTurnOn = !FlashlightTurnOn;
                if (FlashlightTurnOn)
                {
                    await Xamarin.Essentials.Flashlight.TurnOnAsync();
                }
                else
                {
                    await Xamarin.Essentials.Flashlight.TurnOffAsync();
                }
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
            {
                Console.WriteLine($"打开电筒 FeatureNotSupported {fnsEx.Message}");
                // Handle not supported on device exception
            }
            catch (Xamarin.Essentials.PermissionException pEx)
            {
                Console.WriteLine($"打开电筒 Permission {pEx.Message}");
                // Handle permission exception
            }
        }

        public void SpeakMultiple( )
        {
            IsBusy2 = true;
            // The three SpeakAsync calls start at once and WhenAll waits for all of them. The
            // continuation runs whether they finish or fail, and it is posted to the captured
            // synchronization context, so IsBusy2 is cleared on the thread that called this
            // method.
            _ = Task.WhenAll(Xamarin.Essentials.TextToSpeech.SpeakAsync("Hello World 1"), Xamarin.Essentials.TextToSpeech.SpeakAsync("Hello World 2"), Xamarin.Essentials.TextToSpeech.SpeakAsync("Hello World 3"))
               .ContinueWith(t => IsBusy2 = false, TaskScheduler.FromCurrentSynchronizationContext());
        }

    }
}
