// Stand-in for the phone's Microsoft.Phone.Shell.IdleDetectionMode.
namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled,
    }
}
