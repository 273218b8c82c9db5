// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceInfo: one network interface.
namespace Microsoft.Phone.Net.NetworkInformation
{
    /// <summary>
    /// Unlike the phone's, holds only type and state.
    /// </summary>
    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(NetworkInterfaceType interfaceType, ConnectState interfaceState)
        {
            this.InterfaceType = interfaceType;
            this.InterfaceState = interfaceState;
        }

        public NetworkInterfaceType InterfaceType { get; private set; }

        public ConnectState InterfaceState { get; private set; }
    }
}
