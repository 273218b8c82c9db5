// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterface: whether the phone has a
// network, as DeviceNetworkInformation tells it.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class NetworkInterface
    {
        public static bool GetIsNetworkAvailable()
        {
            return DeviceNetworkInformation.IsNetworkAvailable;
        }
    }
}
