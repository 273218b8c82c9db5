// Stand-in for the phone toolkit's Microsoft.Phone.Controls.TransitionService: it keeps each element's page
// transitions; none is played.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public static class TransitionService
    {
        /// <summary>
        /// Private and registered with Register here, whereas the toolkit's is a public attached
        /// property with a matching getter.
        /// </summary>
        private static readonly DependencyProperty NavigationInTransitionProperty =
            DependencyProperty.Register("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), new PropertyMetadata(null));

        private static readonly DependencyProperty NavigationOutTransitionProperty =
            DependencyProperty.Register("NavigationOutTransition", typeof(NavigationOutTransition), typeof(TransitionService), new PropertyMetadata(null));

        public static void SetNavigationInTransition(UIElement element, NavigationInTransition value)
        {
            element.SetValue(NavigationInTransitionProperty, value);
        }

        public static void SetNavigationOutTransition(UIElement element, NavigationOutTransition value)
        {
            element.SetValue(NavigationOutTransitionProperty, value);
        }
    }
}
