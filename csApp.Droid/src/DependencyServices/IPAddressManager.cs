/*
 * Registers Android implementations with Xamarin.Forms' DependencyService and supplies device
 * facts: the first IPv4 address of an active interface, a hardware address, the Android ID and the
 * app's version name. Every method reads the platform on each call and keeps no state.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.Provider;
using DORVOLIO.Services;

[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.DependencyServices.IPAddressManager))]
[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.DependencyServices.SQLite_Android))]
namespace csApp.Droid.DependencyServices
{
    class IPAddressManager : IIPAddressManager
    {
        public string GetIPAddress()
        {
            // The host name resolves to loopback on a device, so the addresses come from the
            // interfaces that are up and not loopback.
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();

            // Only the first such IPv4 address is returned; null when there is none.
            if(addresses != null && addresses.Length > 0 && addresses[0] != null)
            {
                return addresses[0].ToString();
            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Same interface filter as GetIPAddress, but no IPv4 check, so the interface used here
        /// need not be the one whose address GetIPAddress returns. PhysicalAddress.ToString gives
        /// hex digits without separators; null when no interface is up.
        /// </summary>
        public string firstMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }

        public string GetIdentifier()
        {
            // Secure setting read through the application context's content resolver.
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            // Flags 0 asks for no extra package details, since only VersionName is needed.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
