// Stand-in for the phone's Windows.Phone.System.UserProfile.LockScreenRequestResult.
namespace Windows.Phone.System.UserProfile
{
    public enum LockScreenRequestResult
    {
        Denied,
        Granted,
    }
}
