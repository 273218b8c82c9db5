// Stand-in for the phone's System.Windows.Controls.Page: the frame that shows it gives it its navigation
// service and context and tells it of each navigation.
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
