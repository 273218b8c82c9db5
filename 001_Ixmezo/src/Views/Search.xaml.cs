/*
 * Search page. Path encodes the search text and optional flags into a query string, and
 * OnNavigatedTo reads them back: it may clear the back stack, checks login, and creates a
 * SearchViewModel bound to ResultsList. Because the view model is built only once per page
 * instance, query values on later arrivals are ignored. Back with an empty history is redirected
 * to MainPage, and leaving the page clears the search box and, on Back, the result images.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using RalroZa.Helpers;
using Ixmezo.ViewModels;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ixmezo.Helpers;
using System.Linq;

namespace Ixmezo.Views
{
    public partial class Search : IxmezoApplicationPage
    {
        public Search() 
            : base(true)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each flag is appended only when true, as "True" from bool.ToString, so an absent key
        /// means false; e.g. Path("jazz", clearBackStack: true) gives
        /// /Views/Search.xaml?searchText=jazz&amp;clearBackStack=True.
        /// </summary>
        public static Uri Path(string searchText, bool navigateToMatch = false, bool clearBackStack = false, bool navigateToFirstResult = false)
        {
            string uri = string.Format("/Views/Search.xaml?searchText={0}", HttpUtility.UrlEncode(searchText));
            if (navigateToMatch)
                uri += "&navigateToMatch=" + navigateToMatch;
            if (navigateToFirstResult)
                uri += "&navigateToFirstResult=" + navigateToFirstResult;
            if (clearBackStack)
                uri += "&clearBackStack=" + clearBackStack;
            return new Uri(uri, UriKind.Relative);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The back stack is handled before the login check and outside the dispatcher call, so
            // it happens during this navigation whatever the login result.
            if (NavigationContext.QueryString.ContainsKey("clearBackStack"))
            {
                // Clearing applies only to a new navigation, not to a return by Back; the key is
                // then removed from the query string whether or not clearing happened.
                if (bool.Parse(NavigationContext.QueryString["clearBackStack"]) && e.NavigationMode == NavigationMode.New)
                {
                    var entry = NavigationService.RemoveBackEntry();
                    while (entry != null)
                    {
                        entry = NavigationService.RemoveBackEntry();
                    }
                }
                NavigationContext.QueryString.Remove("clearBackStack");
            }
            if (await SessionHelper.EnsureUserLoggedIn(App.Model))
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    if (this.ViewModel == null)
                    {
                        string searchText = null;
                        bool navigateToMatch = false;
                        bool navigateToFirstResult = false;

                        // TryParse leaves a flag false when its value is not a valid bool, whereas
                        // the bool.Parse above would throw on such a value.
                        if (NavigationContext.QueryString.ContainsKey("navigateToMatch"))
                            bool.TryParse(NavigationContext.QueryString["navigateToMatch"], out navigateToMatch);

                        if (NavigationContext.QueryString.ContainsKey("navigateToFirstResult"))
                            bool.TryParse(NavigationContext.QueryString["navigateToFirstResult"], out navigateToFirstResult);

                        if (NavigationContext.QueryString.ContainsKey("searchText"))
                            searchText = NavigationContext.QueryString["searchText"];

                        this.ViewModel = new SearchViewModel(this, SessionManager.Instance, App.Model, ResultsList, searchText, navigateToMatch, navigateToFirstResult);
                    }
                });
            }
            else
            {
                NavigationService.Navigate(MainPage.Path());
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // With an empty history the default Back would leave the app, so it is cancelled and
            // MainPage is shown instead, e.g. after a search opened with clearBackStack.
            if (App.RootFrame.BackStack.Count() == 0)
            {
                e.Cancel = true;
                App.Current.IsUnlocking = false;
                NavigationService.Navigate(MainPage.Path());
                App.RootFrame.RemoveBackEntry();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                // memory cleanup. 
                var images = ResultsList.GetVisualDescendants().Where(c => c is Image);

                foreach (var item in images)
                {
                    var img = item as Image;
                    if (img != null)
                    {
                        var bi = img.Source as BitmapImage;
                        if (bi != null)
                        {
                            bi.UriSource = null;
                        }
                        img.Source = null;
                    }
                }
            }

            // The search box is cleared on every navigation away, not only on Back.
            searchControl.ClearSearchText();
        }

        private void CheckForEnterPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Hide the on screen keyboard
                Focus();
            }
        }
    }
}
