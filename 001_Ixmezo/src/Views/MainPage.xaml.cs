using System;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Ixmezo.Helpers;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using Ixmezo.Resources;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Device.Location;

namespace Ixmezo.Views
{
    public partial class MainPage : IxmezoApplicationPage
    {
        public MainPage()
            : base(true)
        {
            InitializeComponent();
            Loaded += Main_Loaded;
        }

        public static Uri Path()
        {
            return new Uri("/Views/MainPage.xaml", UriKind.Relative);
        }

        public static Uri Path(string deepLink)
        {
            return new Uri(String.Format("/Views/MainPage.xaml?deepLink={0}", deepLink), UriKind.Relative);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Captured before the flag is set below, so a later branch can tell whether this is
            // the first arrival in this run of the app.
            bool firstVisit = App.MainPageVisited;
            // A Reset navigation does not mark the page as visited, so the arrival that follows it
            // is still treated as the first.
            if (e.NavigationMode != NavigationMode.Reset)
            {
                App.MainPageVisited = true;
            }

            base.OnNavigatedTo(e);

            // We no longer want to return to the start up page
            ClearBackStack();

            string deepLink = null;

            // See if this page was navigated to via a deep link
            if (NavigationContext.QueryString.ContainsKey("deepLink"))
            {
                deepLink = NavigationContext.QueryString["deepLink"];
                // The parameter is removed so that returning to this page does not follow the same
                // deep link again.
                NavigationContext.QueryString.Remove("deepLink");
            }

            try
            {
                // Check to make sure we have a valid authentication token
                if (!SessionHelper.HasValidAuthentication())
                {
                    if (!String.IsNullOrEmpty(deepLink))
                    {
                        // A signed-out user goes to sign-in with the deep link passed along, so
                        // the link can be followed once sign-in is done.
                        NavigateTo(StartUp.DeepLinkPath(new Uri(deepLink, UriKind.Relative)));
                    }
                    else
                    {
                        NavigateTo(StartUp.Path);
                    }
                }
                else if (!String.IsNullOrEmpty(deepLink))
                {
                    // A deep link leaves this page at once, so the visited flag is restored to its
                    // value before this navigation; the next real arrival still counts as the
                    // first.
                    App.MainPageVisited = firstVisit;
                    NavigateTo(new Uri(deepLink, UriKind.Relative));
                }
                else if (e.NavigationMode != NavigationMode.Refresh)
                {
                    if (e.NavigationMode == NavigationMode.New)
                    {
                        // A New navigation never resets the search text; other modes reset it only
                        // when this page started the navigation.
                        InitializePage(e.NavigationMode, false, !firstVisit);
                    }
                    else
                    {
                        InitializePage(e.NavigationMode, e.IsNavigationInitiator, !firstVisit);
                    }
                }
            }
            catch { }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Fixes a crash when coming from the orientation change.
            //      RenderTarget->FillOpacityMask' : parameter 2 is not a render target that can be used as a mask
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                searchControl.ClearSearchText();

                // If we are navigating to the start up page (sign-in)
                // we don't need to unload our VM
                if (e.Uri != StartUp.Path && ViewModel is MainViewModel)
                {
                    (ViewModel as MainViewModel).Unload();
                }

                // The page lets go of the shared view model. App.MainVm still keeps it, so a later
                // visit can reuse it.
                ViewModel = null;
                DataContext = null;

                if (AppBar != null)
                {
                    AppBar.MenuItems.Clear();
                }
                AppBar = null;
                ItemsControl = null;
            });
        }

        /// <summary>
        /// Initializes MainPage
        /// </summary>
        /// <param name="navigationMode"></param>
        /// <param name="resetSearchText"></param>
        /// <param name="updateRecentStations"></param>
        private void InitializePage(NavigationMode navigationMode, bool resetSearchText, bool updateRecentStations)
        {
            // Remove our back stack so the user doesn't navigate back
            // to a previous instance of this page
            for (var entry = NavigationService.RemoveBackEntry(); entry != null; entry = NavigationService.RemoveBackEntry())
            {
            }

            // Deferred to the dispatcher so it runs after the navigation completes; by then the
            // page may have been navigated away from, which clears ViewModel.
            Dispatcher.BeginInvoke(() =>
            {
                // During the first call, if we've already navigated from the page
                // we can leave the code below and take a no-op.
                if (ViewModel == null)
                {
                    if (App.MainVm == null)
                    {
                        // This is the first time the main page has been accessed for this user.  This could be
                        // a deep link, a reset launch, or they just logged in.

                        App.MainVm = new MainViewModel(this, SessionManager.Instance, App.Model, new BackgroundAudioPlayer());
                        // Don't call Load here, we'll call it in Init() after the station has been loaded.
                        App.MainVm.UpdateRecentStations(false);
                    }
                    else
                    {
                        // This is the second time the main page has been accessed for this user.
                        // This means that we're here because we navigated back to it from the 
                        // start up page (sign-in), or now from the station list.

                        App.MainVm.UpdateRecentStations(true);
                        // A shared view model that already exists is reloaded here. Its reset flag
                        // is true only for a Reset navigation.
                        App.MainVm.Load(resetSearchText, navigationMode == NavigationMode.Reset);
                    }

                    // Set our new VM (similar to the below).
                    ViewModel = App.MainVm;
                }
                else
                {
                    // This is the third time the main page has been accessed for this user.
                    // This means we navigated here, or back here from the start up page (sign-in),
                    // and are not the original launch of this page.

                    App.MainVm.UpdateRecentStations(true);
                    // This page already holds a view model, so the reset flag is always false on
                    // this path.
                    App.MainVm.Load(resetSearchText, false);

                    // Delete our map to our view
                    ViewModel = null;
                    // Set our new VM.
                    ViewModel = App.MainVm;


                    // Update station list only if needed
                    if (updateRecentStations) App.MainVm.UpdateRecentStations(true);
                }
            });


        }

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the Version attribute of the App element in the manifest that ships with the
            // package.
            string currentVersion = GetCurrentVersionFromManifest();

            bool checkForUpdate = IsAppOutOfDate(currentVersion);

            if (checkForUpdate)
            {
                UpdateVersion(currentVersion);
            }

            // Unsubscribed so the version check runs only once for each page instance.
            Loaded -= Main_Loaded;
        }

        private string GetCurrentVersionFromManifest()
        {
            XDocument xdoc = XDocument.Load("WMAppManifest.xml");
            return xdoc.Root.Element("App").Attribute("Version").Value;
        }

        private bool IsAppOutOfDate(string currentVersion)
        {
            // True only when the store version is known and its text differs from the installed
            // version; the order is decided in UpdateVersion.
            return (SessionHelper.VersionNumber != null
                && SessionHelper.VersionNumber.WindowsAppStore != null
                && SessionHelper.VersionNumber.WindowsAppStore != currentVersion);
        }

        private void UpdateVersion(string currentVersion)
        {
            string[] installedVersionNumber = currentVersion.Split('.');
            string[] lastVersionNumber = SessionHelper.VersionNumber.WindowsAppStore.Split('.');
            // Compares the parts one by one, left to right, and stops at the first part that
            // differs. Example: 1.4.2 against 1.10.0 differs at the second part, and 4 < 10 offers
            // the update. Only the parts both versions have are compared, and a part that is not a
            // number ends the comparison without an update.
            for (int i = 0; i < lastVersionNumber.Length && i < installedVersionNumber.Length; i++)
            {
                if (installedVersionNumber[i] != lastVersionNumber[i])
                {
                    int installedPart, lastPart;
                    if (!int.TryParse(installedVersionNumber[i], out installedPart) || !int.TryParse(lastVersionNumber[i], out lastPart))
                    {
                        break;
                    }

                    if (installedPart < lastPart)
                    {
                        try
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(ShowUpdateDialog);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error calling Deployment.Current.Dispatcher.BeginInvoke", e);
                        }
                        break;
                    }
                    else if (installedPart > lastPart)
                    {
                        break;
                    }
                }
            }
        }

        // We need to validate the version number after Login, but before any other actions in the app
        private async void ShowUpdateDialog()
        {
            try
            {
                DateTime lastDateTimeChecked = SessionHelper.Settings.LastUpdateCheckTime;
                DateTime currentDateTimeChecked = DateTime.Now;
                TimeSpan timeBetweenUpdateChecks = currentDateTimeChecked.Subtract(lastDateTimeChecked);

                // only show the dialog once every 24 hours
                if (timeBetweenUpdateChecks > TimeSpan.FromHours(24))
                {
                    SessionHelper.Settings.LastUpdateCheckTime = DateTime.Now;

                    MessageBoxResult update = ShowMessage(AppResources.Main_UpdateAvailable, AppResources.Main_Update, MessageBoxButton.OKCancel);
                    if (update == MessageBoxResult.OK)
                    {
                        await Windows.System.Launcher.LaunchUriAsync(new Uri(AppResources.WindowsStoreIxmezoUrl));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds a menu item that invalidates the session token and another that throws an exception
        /// on click. It also checks for a previously recorded exception.
        /// </summary>
        private void DebugMainPageLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at the start so the menu items are added only once.
            Loaded -= DebugMainPageLoaded;

            LittleWatson.CheckForPreviousException();

            ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem();
            menuItem.Text = "Invalidate Auth token";
            menuItem.Click += (clickSender, clickEvent) =>
            {
                SessionHelper.InvalidateAuthenticationToken();
            };

            ApplicationBar.MenuItems.Add(menuItem);

            ApplicationBarMenuItem exceptionMenuItem = new ApplicationBarMenuItem();
            exceptionMenuItem.Text = "Throw Exception";
            exceptionMenuItem.Click += OnThrowDebugException;
            ApplicationBar.MenuItems.Add(exceptionMenuItem);
        }

        private void OnThrowDebugException(object sender, EventArgs args)
        {
            throw new Exception();
        }
    }
}
