// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the machine's
// network is the phone's Wi-Fi; it has no cellular data. The phone's servers run on this machine, so an interface up,
// its loopback too, is a network. A test switches the phone's radios off with IsFlightMode.
using System.Linq;
using NetInterface = System.Net.NetworkInformation.NetworkInterface;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        /// <summary>The phone's flight mode, which a test sets: no network.</summary>
        public static bool IsFlightMode { get; set; }

        public static bool IsNetworkAvailable
        {
            get { return !IsFlightMode && NetInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up); }
        }

        public static bool IsWiFiEnabled
        {
            get { return IsNetworkAvailable; }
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
