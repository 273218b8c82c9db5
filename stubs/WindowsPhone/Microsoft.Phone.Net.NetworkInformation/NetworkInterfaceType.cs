// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType: the kinds of
// interface a phone has.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }
}
