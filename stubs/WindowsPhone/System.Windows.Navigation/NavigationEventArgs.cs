// Stand-in for the phone's System.Windows.Navigation.NavigationEventArgs.
namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode navigationMode, bool isNavigationInitiator)
        {
            this.Content = content;
            this.Uri = uri;
            this.NavigationMode = navigationMode;
            this.IsNavigationInitiator = isNavigationInitiator;
        }

        /// <summary>The page navigated to.</summary>
        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }
    }
}
