/*
 * Maps the running application's content scale factor to a Resolutions value, reading
 * Application.Current.Host.Content.ScaleFactor again on each property access.
 */
using System.Windows;

namespace Ixmezo.LockScreenAgent
{
    internal static class ResolutionHelper
    {

        public static Resolutions CurrentResolution
        {
            get
            {
                if (IsWxga)
                    return Resolutions.WXGA;
                if (Is720p)
                    return Resolutions.HD720p;
                // Any scale factor other than 160 or 150 ends here, so an unexpected value also
                // reports WVGA.
                return Resolutions.WVGA;
            }
        }

        private static bool IsWvga
        {
            get { return (Application.Current.Host.Content.ScaleFactor == 100); }
        }

        private static bool IsWxga
        {
            get { return (Application.Current.Host.Content.ScaleFactor == 160); }
        }

        private static bool Is720p
        {
            get { return (Application.Current.Host.Content.ScaleFactor == 150); }
        }
    }
}
