/*
 * Routes app start-up. Arriving here empties the back stack; once loaded, the page reads an
 * optional deepLink and makes sure it asks for the back stack to be cleared. A device already
 * associated shows the loading indicator and signs in automatically through StartUpViewModel, then
 * opens the deep link, the main page, or the sign-in page on failure. Otherwise it goes straight
 * to the sign-in page carrying the deep link. With no network, InitializeApp schedules itself
 * again through a DispatcherTimer until its retries run out, then shows the no-connection page.
 */
using System;
using System.Windows;
using Ixmezo.ViewModels;
using Microsoft.Phone.Net.NetworkInformation;
using RalroZa.Helpers;

namespace Ixmezo.Views
{
    public partial class StartUp : IxmezoApplicationPage
    {
        /// <summary>
        /// Path represents a constant value that points to the Uri path for this page
        /// </summary>
        public static Uri Path
        {
            get
            {
                return new Uri("/Views/StartUp.xaml", UriKind.Relative);
            }
        }

        /// <summary>
        /// Wraps a page URI as StartUp's deepLink value. Both the page text and the added
        /// "&amp;clearBackStack=true" are URL-encoded, so once the query string is decoded the
        /// deepLink value reads page + "&amp;clearBackStack=true" instead of adding a parameter to
        /// StartUp itself. Encoding leaves the letters of clearBackStack unchanged, so the check
        /// also finds a marker already in the page.
        /// </summary>
        public static Uri DeepLinkPath(Uri page)
        {
            string path = string.Format("/Views/StartUp.xaml?deepLink={0}", HttpUtility.UrlEncode(page.OriginalString));

            if (!path.Contains("clearBackStack"))
            {
                path += HttpUtility.UrlEncode("&clearBackStack=true");
            }

            return new Uri(path, UriKind.Relative);
        }

        public StartUp()
            : base(authRequired: false)
        {
            InitializeComponent();
            this.Loaded += this.StartUpLoaded;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Every back entry is removed, whatever the navigation mode.
            while (this.NavigationService.CanGoBack)
            {
                this.NavigationService.RemoveBackEntry();
            }
        }

        private void StartUpLoaded(object sender, RoutedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string deepLink = null;
                if (this.NavigationContext.QueryString.ContainsKey("deepLink"))
                {
                    deepLink = this.NavigationContext.QueryString["deepLink"];
                    // Add query string if missing
                    if (!deepLink.Contains("clearBackStack"))
                    {
                        deepLink += "clearBackStack=True";
                    }
                    // Force back stack to clear regardless of value
                    else if (deepLink.Contains("clearBackStack=False"))
                    {
                        // Only the exact texts clearBackStack=False and clearBackStack=false are
                        // rewritten to True; any other existing value is left as is.
                        deepLink = deepLink.Replace("clearBackStack=False", "clearBackStack=True");
                    }
                    else if (deepLink.Contains("clearBackStack=false"))
                    {
                        deepLink = deepLink.Replace("clearBackStack=false", "clearBackStack=True");
                    }
                }

                // An associated device signs in automatically; otherwise the sign-in page gets the
                // deep link re-encoded so it stays one query value.
                if (SessionHelper.IsDeviceAssociated())
                {
                    this.loadingIndicator.Visibility = Visibility.Visible;
                    // An empty deep link counts as none.
                    this.InitializeApp(!string.IsNullOrEmpty(deepLink) ? new Uri(deepLink, UriKind.Relative) : null);
                }
                else
                {
                    this.NavigateTo(deepLink != null ? SignIn.Path(HttpUtility.UrlEncode(deepLink)) : SignIn.Path());
                }
            });
        }

        /// <summary>
        /// With the default of 3 and no network, the check runs four times: retries 3, 2 and 1 each
        /// wait 2 seconds before the next try, and retries 0 goes to NoConnection, about 6 seconds
        /// in all.
        /// </summary>
        private void InitializeApp(Uri deepLink, int retries = 3)
        {
            //Check network state to determine whether to continue or show NetworkError page.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var vm = new StartUpViewModel(this, SessionManager.Instance, App.Model);
                // SignInUser's result is passed back through the UI dispatcher before navigating;
                // success opens the deep link or the main page, failure opens the sign-in page.
                vm.CheckIPAddress(null,
                    () => vm.SignInUser(success =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(()=>
                        {
                            try
                            {
                                if (success)
                                {
                                    if (deepLink != null)
                                    {
                                        this.NavigateTo(deepLink);
                                        return;
                                    }
                                    else
                                    {
                                        this.NavigateTo(MainPage.Path());
                                        return;
                                    }
                                }
                                else
                                {
                                    // Sign-in failed, update password
                                    this.NavigateTo(SignIn.Path());
                                    return;
                                }
                            }
                            catch
                            {
                                // Do nothing, just here to catch any unhandled exceptions that might be thrown while trying to navigate to a previously deactivated page.
                            }
                        });
                    }));
            }
            else
            {
                if (retries > 0)
                {
                    // Retry every 2 seconds
                    this.Retry(deepLink, retries: retries, seconds: 2);
                }
                else
                {
                    this.NavigateTo(NoConnection.Path);
                }
            }
        }

        private void Retry(Uri deepLink, int retries, double? seconds = null)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var timer = new System.Windows.Threading.DispatcherTimer();
                // A given seconds value wins; otherwise 6 / retries is integer division, so 3
                // gives 2 seconds, 4 gives 1 and 7 gives 0. InitializeApp always passes 2.
                timer.Interval = TimeSpan.FromSeconds(seconds.HasValue ? seconds.Value : (6 / retries));
                timer.Tick += (sender, args) =>
                {
                    // Stopped on the first tick so each timer triggers exactly one more attempt
                    // with one fewer retry.
                    timer.Stop();
                    this.InitializeApp(deepLink, retries - 1);
                };
                timer.Start();
            });
        }
    }
}
