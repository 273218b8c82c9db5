// Stand-in for the phone's System.Windows.Navigation.NavigationService: a page's way to its frame.
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return this.frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return this.frame.Navigate(source);
        }

        public void GoBack()
        {
            this.frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return this.frame.RemoveBackEntry();
        }
    }
}
