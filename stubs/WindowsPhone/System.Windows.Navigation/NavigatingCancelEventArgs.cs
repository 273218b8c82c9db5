// Stand-in for the phone's System.Windows.Navigation.NavigatingCancelEventArgs.
using System.ComponentModel;

namespace System.Windows.Navigation
{
    public class NavigatingCancelEventArgs : CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; private set; }
    }
}
