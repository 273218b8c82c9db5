// Stand-in for the phone's Windows.Phone.ApplicationModel.ApplicationProfile: the mode the phone runs in
// (Kids Corner is Alternate), which a test may set.
namespace Windows.Phone.ApplicationModel
{
    public static class ApplicationProfile
    {
        public static ApplicationProfileModes Modes { get; set; }
    }
}
