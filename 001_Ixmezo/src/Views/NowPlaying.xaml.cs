/*
 * Drives the now-playing page. On each arrival it attaches one view model, kept in a static field
 * across page instances, and checks login. It then uses the navigation mode and the
 * stationToken/stationName query values to decide whether to start a new station, reload the
 * current one, go back, or only refresh the UI. The page lends its three popups to the view model
 * when attaching and detaches on leaving, so the view model works with the current instance's
 * controls. A short one-shot timer gives a second UI refresh after a Reset navigation, and the
 * back key closes popups before the page is left.
 */
using Microsoft.Phone.Shell;
using Ixmezo.Helpers;
using Ixmezo.Resources;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.AppStudio.Phone.Extensions;

namespace Ixmezo.Views
{
    public partial class NowPlaying : IxmezoApplicationPage
    {
        // This needs to be static because multiple instances of this class get constructed during one session (Chute -> NowPlaying) 
        private static NowPlayingViewModel nowPlayViewModel;

        /// <summary>
        /// One-shot 50 ms timer that is started after a Reset navigation; its tick stops it and
        /// refreshes the UI a second time.
        /// </summary>
        private DispatcherTimer resetTimer;

        /// <summary>
        /// True from OnNavigatedTo until OnNavigatedFrom; the timer checks it so that a tick after
        /// leaving does not touch a view model that has been detached.
        /// </summary>
        private bool isCurrentPage;

        public NowPlaying()
            : base(true)
        {
            InitializeComponent();
            this.Loaded += (sender, args) => { LittleWatson.CheckForPreviousException(); };

            this.resetTimer = new DispatcherTimer();
            this.resetTimer.Interval = TimeSpan.FromMilliseconds(50);
            this.resetTimer.Tick += this.ResetTimer_Tick;

            // A swipe to another track resets the title scroller to its start, as does the view
            // model's SelectedTrackChanged event attached in OnNavigatedTo.
            this.TrackSwiper.SelectedIndexChanged += this.SelectedTrackChanged;
        }

        /// <summary>
        /// Builds the page URI with every value URL-encoded; clearBackStack is written as True or
        /// False, which Boolean.Parse reads back in OnNavigatedTo. For example, Path("42", "Jazz")
        /// gives
        /// /Views/NowPlaying.xaml?stationToken=42&amp;stationName=Jazz&amp;stationArtUri=&amp;clearBackStack=True.
        /// </summary>
        public static Uri Path(string stationToken = "-1", string stationName = "",
                               string stationArtUri = "", bool clearBackStack = true)
        {
            return new Uri(
                $"/Views/NowPlaying.xaml?stationToken={HttpUtility.UrlEncode(stationToken)}&stationName={HttpUtility.UrlEncode(stationName)}&stationArtUri={HttpUtility.UrlEncode(stationArtUri)}&clearBackStack={clearBackStack}",
                UriKind.Relative);
        }

        /// <summary>
        /// Back first steps out of popups. From share options it returns to the share popup, and an
        /// open share or start-station popup is closed. Each of these cancels the back press, so
        /// the page handles leaving only when no popup is open.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            NowPlayingViewModel vm = this.ViewModel as NowPlayingViewModel;

            App.Current.ResetFlag = false;

            if (vm != null && vm.ShareOptionsPopup != null && vm.ShareOptionsPopup.IsOpen)
            {
                vm.OpenPopup(vm.SharePopup);
                e.Cancel = true;
                return;
            }

            if (vm != null && vm.SharePopup != null && vm.SharePopup.IsOpen)
            {
                vm.ClosePopup();
                e.Cancel = true;
                return;
            }

            if (vm != null && vm.StartStationPopup != null && vm.StartStationPopup.IsOpen)
            {
                vm.ClosePopup();
                e.Cancel = true;
                return;
            }

            // There is no back entry for this page, so return home
            if (App.RootFrame.BackStack == null || !App.RootFrame.BackStack.Any())
            {
                // With an empty back stack, back would leave the app, so it is cancelled and the
                // main page is opened instead.
                e.Cancel = true;
                App.Current.IsUnlocking = false;
                NavigateTo(MainPage.Path());
                App.RootFrame.RemoveBackEntry();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Cleared first so that a timer tick already queued does nothing.
            this.isCurrentPage = false;

            if (this.resetTimer.IsEnabled)
            {
                this.resetTimer.Stop();
            }

            // Unloads the tracks, unhooks this page's handler and drops the reference, so the next
            // OnNavigatedTo reattaches the shared view model with that page's popups.
            if (this.ViewModel != null)
            {
                (this.ViewModel as NowPlayingViewModel).UnloadTracks();
                (this.ViewModel as NowPlayingViewModel).SelectedTrackChanged -= this.SelectedTrackChanged;
                this.ViewModel = null;
            }

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// The shared view model is created or refreshed and attached before the login await, so
        /// every branch below and the reset timer can use it.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (nowPlayViewModel == null)
            {
                // First time since the app was launched, create a view model for this page
                nowPlayViewModel = new NowPlayingViewModel(this, SessionManager.Instance, App.Model, new BackgroundAudioPlayer(),
                                                           this.SharePopup, this.shareOptionsPopup, this.startStationPopup);
            }
            else
            {
                // Otherwise, for subsequently created instances of this page, update the vm's player reference
                nowPlayViewModel.BackgroundAudioPlayer.UpdateInternalPlayerReference();
            }

            // Null for a fresh instance or after OnNavigatedFrom cleared it. The static view model
            // is given this instance's popups, because those passed at construction belong to the
            // first page instance.
            if (this.ViewModel == null)
            {
                this.ViewModel = nowPlayViewModel;
                (this.ViewModel as NowPlayingViewModel).SharePopup = this.SharePopup;
                (this.ViewModel as NowPlayingViewModel).ShareOptionsPopup = this.shareOptionsPopup;
                (this.ViewModel as NowPlayingViewModel).StartStationPopup = this.startStationPopup;
                (this.ViewModel as NowPlayingViewModel).SelectedTrackChanged += this.SelectedTrackChanged;
            }

            NowPlayingViewModel vm = this.ViewModel as NowPlayingViewModel;

            // Any arrival other than Back starts at the first track; Back keeps the track the user
            // left on.
            if (e.NavigationMode != NavigationMode.Back)
            {
                vm.SelectedTrackIndex = 0;
            }

            this.isCurrentPage = true;

            // If the user is not logged in, a New navigation goes to start-up through DeepLinkPath
            // built from this page's URI, and other modes go to the plain start-up page.
            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            if (!isLoggedIn)
            {
                if (e.NavigationMode == NavigationMode.New)
                {
                    this.NavigateTo(StartUp.DeepLinkPath(e.Uri));
                }
                else
                {
                    this.NavigateTo(StartUp.Path);
                }
            }
            else if (e.NavigationMode != NavigationMode.Back &&
                this.NavigationContext.QueryString.ContainsKey("stationToken") &&
                this.NavigationContext.QueryString.ContainsKey("stationName"))
            {
                // Query values are read here only when not navigating Back, so a back arrival does
                // not restart a station through this branch.
                string stationId = this.NavigationContext.QueryString["stationToken"];
                string stationName = this.NavigationContext.QueryString["stationName"];
                // A token that differs from vm.StationId means another station was asked for,
                // while a matching token keeps the station that is already loaded.
                if (stationId != vm.StationId)
                {
                    // This is not the station that was recently playing: unload it and start playing this new station.
#pragma warning disable 4014
                    vm.Unload();
                    vm.InitializeNowPlaying(stationId, stationName).IgnoreResult();
#pragma warning restore 4014
                }
                else if (Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track == null)
                {
                    // we're returning to this page but BgAudio must have been Close()'ed so just reload 
                    // this station id.
                    bool kidsCornerRequested = (vm.KidsCornerChanged() && !App.MainPageVisited) ||
                                               (!App.MainPageVisited && e.NavigationMode == NavigationMode.Reset);

                    // kidsCornerRequested is true when the main page has not been visited and
                    // either the view model reports a kids corner change or this is a Reset
                    // navigation. For example, a New navigation with no change and the main page
                    // visited gives false, so the station reloads. A Reset before the main page
                    // was visited gives true and takes the branch below.
                    if (!kidsCornerRequested &&
                        e.NavigationMode == NavigationMode.New)
                    {
#pragma warning disable 4014
                        vm.Unload();
                        vm.InitializeNowPlaying(stationId, stationName).IgnoreResult();
#pragma warning restore 4014
                    }
                    else if (kidsCornerRequested)
                    {
                        // The recent-stations and all-stations view models are refreshed only if
                        // they exist, and then the page goes back.
                        if (App.MainVm != null)
                        {
                            App.MainVm.UpdateRecentStations(true); 
                        }
                        if (App.AllStationsVm != null)
                        {
#pragma warning disable 4014
                            App.AllStationsVm.RefreshNowPlaying(string.Empty);
#pragma warning restore 4014
                        }
                        this.GoBack();
                    }
                    else if (e.NavigationMode == NavigationMode.Reset)
                    {
                        vm.UpdateUI();
                    }
                }
                else
                {
                    // The same station is still loaded in the background player, so only the
                    // display is refreshed.
                    if (Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track != null)
                    {
                        vm.UpdateUI();
                    }
                }
            }
            else if (e.NavigationMode == NavigationMode.Reset)
            {
                // UpdateUI runs now and again when the timer fires 50 ms after the queued
                // StartResetTimer call, which does nothing if the page was left in the meantime.
                vm.UpdateUI();
                this.Dispatcher.BeginInvoke(() => { this.StartResetTimer(); });
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                // An empty station name on Back means the view model holds no station. It is
                // rebuilt from the token and awaited, so UpdateUI below sees the loaded station.
                if (string.IsNullOrWhiteSpace(vm.StationName))
                {
                    if (this.NavigationContext.QueryString.ContainsKey("stationToken"))
                    {
                        await vm.InitializeNowPlaying(this.NavigationContext.QueryString["stationToken"], string.Empty);
                    }
                }

                vm.UpdateUI();
            }

            /* If clearBackStack flag is true, then clean the journal entries, but only
             * on new navigations. */
            if (this.NavigationContext.QueryString.ContainsKey("clearBackStack"))
            {
                // Boolean.Parse expects True or False as written by Path. RemoveBackEntry returns
                // null once the journal is empty, which ends the loop.
                if (Boolean.Parse(this.NavigationContext.QueryString["clearBackStack"]) &&
                    e.NavigationMode == NavigationMode.New)
                {
                    JournalEntry entry = this.NavigationService.RemoveBackEntry();
                    while (entry != null)
                    {
                        entry = this.NavigationService.RemoveBackEntry();
                    }
                }

                // The key is removed whether or not entries were cleared.
                this.NavigationContext.QueryString.Remove("clearBackStack");
            }
        }

        private void SelectedTrackChanged(object sender, EventArgs e)
        {
            //must scroll horizontally to start before changing track
            this.TitleScroller.ScrollToHorizontalOffset(0);
        }

        private void ResetTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each Start gives exactly one tick.
            this.resetTimer.Stop();

            if (this.isCurrentPage)
            {
                (this.ViewModel as NowPlayingViewModel).UpdateUI();
            }
        }

        private void StartResetTimer()
        {
            if (this.isCurrentPage)
            {
                this.resetTimer.Start();
            }
        }

        #region AppBar Event Handlers

        private void DebugNowPlayingLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself on its first run so the menu item is added once; clicking the item
            // invalidates the authentication token through SessionHelper.
            this.Loaded -= this.DebugNowPlayingLoaded;

            ApplicationBarMenuItem invalidateAuthToken = new ApplicationBarMenuItem();
            invalidateAuthToken.Text = "Invalidate Auth token";
            invalidateAuthToken.Click += (clickSender, clickEvent) =>
            {
                SessionHelper.InvalidateAuthenticationToken();
            };
            this.ApplicationBar.MenuItems.Add(invalidateAuthToken);
        }
        #endregion
    }
}
