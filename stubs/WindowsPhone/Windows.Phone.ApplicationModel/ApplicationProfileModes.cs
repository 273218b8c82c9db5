// Stand-in for the phone's Windows.Phone.ApplicationModel.ApplicationProfileModes.
namespace Windows.Phone.ApplicationModel
{
    public enum ApplicationProfileModes
    {
        Default,
        Alternate,
    }
}
