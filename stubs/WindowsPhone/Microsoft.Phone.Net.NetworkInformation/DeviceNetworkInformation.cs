// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the machine's
// network is the phone's Wi-Fi; it has no cellular data.
using System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        public static bool IsWiFiEnabled
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        public static bool IsCellularDataEnabled
        {
            get { return false; }
        }

        public static bool IsCellularDataRoamingEnabled
        {
            get { return false; }
        }
    }
}
