// Stand-in for the Plugin.Permissions package (not served): the device's permission prompts. Every
// permission is granted here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        /// <summary>
        /// Every check returns Granted here, with no prompt; the real plugin reports the device's
        /// status, which may be Denied.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

        public bool OpenAppSettings()
        {
            Console.WriteLine("[device] open this app's settings");
            return true;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Photos, Storage }

    public enum PermissionStatus { Granted }
}
