// Stand-in for the phone's System.Windows.Navigation.NavigatingCancelEventArgs.
using System.ComponentModel;

namespace System.Windows.Navigation
{
    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode navigationMode)
        {
            this.Uri = uri;
            this.NavigationMode = navigationMode;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }
}
