using DORVOLIO.Models;

namespace csApp.Services
{
    public interface IIPAddressManager
    {

        string GetIPAddress();

        string GetVersion();

        string firstMacAddress();

        string GetIdentifier();
    }
}
