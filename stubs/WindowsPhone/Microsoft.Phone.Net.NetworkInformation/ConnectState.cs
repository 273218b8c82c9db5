// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.ConnectState: whether an interface is up.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum ConnectState
    {
        Disconnected,
        Connected
    }
}
