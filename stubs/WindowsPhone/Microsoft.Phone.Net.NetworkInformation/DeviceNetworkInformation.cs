// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the machine's
// network is the phone's Wi-Fi (on a machine with only its loopback, as in an isolated test, the loopback that
// reaches the service); it has no cellular data.
using System.Linq;
using System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable
        {
            get { return Connected; }
        }

        public static bool IsWiFiEnabled
        {
            get { return Connected; }
        }

        public static bool IsCellularDataEnabled
        {
            get { return false; }
        }

        public static bool IsCellularDataRoamingEnabled
        {
            get { return false; }
        }

        private static bool Connected
        {
            get
            {
                return NetworkInterface.GetIsNetworkAvailable() || NetworkInterface.GetAllNetworkInterfaces().Any(
                    n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down);
            }
        }
    }
}
