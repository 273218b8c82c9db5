// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceList: the machine's
// network interfaces of the kinds a phone has (loopback and the like are left out).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetInterface = System.Net.NetworkInformation.NetworkInterface;
using NetInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public class NetworkInterfaceList : IEnumerable<NetworkInterfaceInfo>, IDisposable
    {
        private readonly List<NetworkInterfaceInfo> interfaces;

        public NetworkInterfaceList()
        {
            this.interfaces = NetInterface.GetAllNetworkInterfaces()
                .Select(i => new { Interface = i, Type = TypeOf(i.NetworkInterfaceType) })
                .Where(i => i.Type != null)
                .Select(i => new NetworkInterfaceInfo(i.Type.Value, i.Interface.OperationalStatus == OperationalStatus.Up ? ConnectState.Connected : ConnectState.Disconnected))
                .ToList();
        }

        public IEnumerator<NetworkInterfaceInfo> GetEnumerator()
        {
            return this.interfaces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
        }

        private static NetworkInterfaceType? TypeOf(NetInterfaceType type)
        {
            switch (type)
            {
                case NetInterfaceType.Ethernet:
                case NetInterfaceType.GigabitEthernet:
                case NetInterfaceType.FastEthernetT:
                case NetInterfaceType.FastEthernetFx:
                    return NetworkInterfaceType.Ethernet;
                case NetInterfaceType.Wireless80211:
                    return NetworkInterfaceType.Wireless80211;
                case NetInterfaceType.Wwanpp:
                    return NetworkInterfaceType.MobileBroadbandGsm;
                case NetInterfaceType.Wwanpp2:
                    return NetworkInterfaceType.MobileBroadbandCdma;
                default:
                    return null;
            }
        }
    }
}
