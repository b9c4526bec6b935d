using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Provider;
using Android.Telephony;
using DORVOLIO.Services;

[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.DependencyServices.IPAddressManager))]
[assembly: Xamarin.Forms.Dependency(typeof(csApp.Droid.DependencyServices.SQLite_Android))]
namespace csApp.Droid.DependencyServices
{
    class IPAddressManager : IIPAddressManager
    {
        public string GetIPAddress()
        {
            var strHostName = Dns.GetHostName();
            var ipEntry = Dns.GetHostAddresses(strHostName);

            // Only the first address the host name resolves to is returned; null when it resolves
            // to none.
            if(ipEntry != null && ipEntry.Length > 0 && ipEntry[0] != null)
            {
                return ipEntry[0].ToString();
            }
             else
            {
                return null;
            }
            
        }

        public string firstMacAddress()
        {
            // Takes the first interface that is up and not loopback, or null if there is none.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }

        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            // Flags of 0 request no extra package details, since only VersionName is read.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
