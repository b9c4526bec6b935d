using DORVOLIO.Models;

namespace DORVOLIO.Services
{
    /// <summary>
    /// Platform contract for reporting the device IP, version, MAC address and identifier.
    /// </summary>
    public interface IIPAddressManager
    {

        string GetIPAddress();

        string GetVersion();

        string firstMacAddress();

        string GetIdentifier();
    }
}
