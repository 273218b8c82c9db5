// Stand-in for the phone's System.Windows.Navigation.NavigationEventArgs.
namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode navigationMode, bool isNavigationInitiator)
        {
            this.Uri = uri;
            this.NavigationMode = navigationMode;
            this.IsNavigationInitiator = isNavigationInitiator;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }
    }
}
