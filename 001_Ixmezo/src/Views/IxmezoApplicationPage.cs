/*
 * Base page for the app's views that also serves as the UI and navigation service handed to view
 * models. NavigateTo queues its work on the dispatcher: http and https links open in the browser,
 * and for other URIs the view model of the page on screen runs OnNavigateFrom before navigating.
 * One popup is tracked at a time, and showing or hiding it each flips the application bar, so the
 * two calls must stay paired. Each arrival on a page points App.MainVm and App.AllStationsVm at
 * that page, reveals the root frame, decides on the idle message and registers background player
 * events.
 */
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Ixmezo.Views
{
    public abstract class IxmezoApplicationPage : PhoneApplicationPage, IUiOperations, INavigationService
    {
        #region Private members

        /// <summary>
        /// Backing field for ViewModel, which is also kept as the page's DataContext.
        /// </summary>
        private ViewModelBase viewModel;
        /// <summary>
        /// The popup opened through ShowPopup; it is null when none has been shown or after
        /// HidePopup's queued work runs.
        /// </summary>
        private Popup currentPopup;
        #endregion

        #region Constructor

        protected IxmezoApplicationPage(bool loadTransitions = true, bool authRequired = false)
        {
            // pages may choose not to load transitions
            if (loadTransitions)
                AddPageTransitions();
        }        

        #endregion

        public ViewModelBase ViewModel
        {
            get
            {
                return this.viewModel;
            }

            // Setting the same instance again leaves DataContext untouched, so bindings are not
            // reset.
            set
            {
                if (this.viewModel != value)
                {
                    this.viewModel = value;
                    this.DataContext = this.viewModel;
                }
            }
        }

        #region INavigationService Implementation

        /// <summary>
        /// Runs on the dispatcher, so the navigation happens after this call returns. An
        /// InvalidOperationException from either branch is swallowed, and then no navigation takes
        /// place.
        /// </summary>
        public void NavigateTo(Uri navigationUri)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (navigationUri.IsAbsoluteUri && (navigationUri.Scheme == "http" || navigationUri.Scheme == "https"))
                    {
                        try
                        {
                            WebBrowserTask webBrowserTask = new WebBrowserTask { Uri = navigationUri };
                            webBrowserTask.Show();
                        }
                        catch (InvalidOperationException) { }
                    }
                    else
                    {
                        // The page on screen is read from the root visual rather than assumed to
                        // be this page, so that page's view model gets OnNavigateFrom.
                        var currentPage = Application.Current.RootVisual.GetValue(ContentControl.ContentProperty) as IxmezoApplicationPage;

                        ViewModelBase currentViewModel = null;
                        if ((currentPage != null) && (currentPage.DataContext != null) && (currentPage.DataContext is ViewModelBase))
                        {
                            currentViewModel = currentPage.DataContext as ViewModelBase;
                            currentViewModel.OnNavigateFrom();
                        }

                        this.NavigationService.Navigate(navigationUri);
                    }
                }
                catch (InvalidOperationException)
                { }
            });
        }
        /// <summary>
        /// Goes back when the journal allows. Otherwise, unless MainPage is already showing, it
        /// queues a navigation to MainPage and calls RemoveBackEntry at once, before that queued
        /// navigation runs. Any exception is swallowed.
        /// </summary>
        public void GoBack()
        {
            try
            {
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else if (App.RootFrame != null)
                {
                    var main = App.RootFrame.Content as MainPage;
                    if (main == null)
                    {
                        NavigateTo(MainPage.Path());
                        App.RootFrame.RemoveBackEntry();
                    }
                }
            }
            catch
            { }
        }
        public bool CanGoBack()
        {
            return this.NavigationService.CanGoBack;
        }
        #endregion

        #region IUiOperations Implementation

        /// <summary>
        /// Returns MessageBoxResult.None when MessageBox.Show throws.
        /// </summary>
        public MessageBoxResult ShowMessage(string message)
        {
            try
            {
                return MessageBox.Show(message);
            }
            catch
            { }
            return MessageBoxResult.None;
        }

        public MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons)
        {
            try
            {
                return MessageBox.Show(message, caption, buttons);
            }
            catch
            { }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Ignores null. Otherwise, on the dispatcher, it flips the app bar, stretches a
        /// FrameworkElement child to the root visual's current size and opens the popup; the new
        /// popup replaces any one held in currentPopup.
        /// </summary>
        public void ShowPopup(Popup popup)
        {
            if (popup != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    ToggleAppBarVisibility();

                    this.currentPopup = popup;
                    if (this.currentPopup.Child is FrameworkElement)
                    {
                        (this.currentPopup.Child as FrameworkElement).Width = (App.Current.RootVisual as FrameworkElement).ActualWidth;
                        (this.currentPopup.Child as FrameworkElement).Height = (App.Current.RootVisual as FrameworkElement).ActualHeight;
                    }

                    this.currentPopup.IsOpen = true;
                });
            }
        }

        /// <summary>
        /// Returns true as soon as an open popup is found, although closing it, clearing the field
        /// and the second app bar flip happen later on the dispatcher. Returns false when nothing
        /// is open.
        /// </summary>
        public bool HidePopup()
        {
            if (this.currentPopup != null && this.currentPopup.IsOpen)
            {
                Deployment.Current.Dispatcher.BeginInvoke
                (
                    () =>
                    {
                        this.currentPopup.IsOpen = false;
                        this.currentPopup = null;
                        ToggleAppBarVisibility();
                    }
                );

                return true;
            }

            return false;
        }

        public void CloseApp()
        {
            App.Current.Terminate();
        }

        /// <summary>
        /// RemoveBackEntry returns null once the journal is empty, which ends the loop.
        /// </summary>
        public void ClearBackStack()
        {
            JournalEntry entry = this.NavigationService.RemoveBackEntry();
            while (entry != null)
            {
                entry = this.NavigationService.RemoveBackEntry();
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// An open popup consumes the back press, because HidePopup returning true cancels the
        /// navigation. ResetFlag is cleared on every back press either way.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            e.Cancel = this.HidePopup();

            App.Current.ResetFlag = false;
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Whichever page was navigated to last becomes the UiOperations of the shared main and
        /// stations view models.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (App.AllStationsVm != null)
                App.AllStationsVm.UiOperations = this;

            if (App.MainVm != null)
                App.MainVm.UiOperations = this;

            // After a reset navigation, the root frame is revealed only after a 200 ms timer;
            // otherwise it is revealed on the next dispatcher pass.
            if (e.NavigationMode == NavigationMode.Reset)
            {
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(200);
                timer.Tick += (sender, args) =>
                {
                    // Stopped on the first tick, so it fires once.
                    timer.Stop();
                    Deployment.Current.Dispatcher.BeginInvoke(() => App.RootFrame.Visibility = Visibility.Visible);
                };
                timer.Start();
            }
            else
                // just show the content
                Deployment.Current.Dispatcher.BeginInvoke(() => App.RootFrame.Visibility = Visibility.Visible);

            CheckShowIdleMessage(e);
            App.RegisterBackgroundPlayerEvents();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e) 
        {
            base.OnNavigatedFrom(e);

            // Leaving by back navigation clears any search text held by an AutoCompleteViewModel.
            if (e.NavigationMode == NavigationMode.Back)
            {
                var vm = this.ViewModel as AutoCompleteViewModel;
                if (vm != null && !string.IsNullOrEmpty(vm.SearchText))
                    vm.SearchText = null;
            }
         }      

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // HidePopup acts only if the tracked popup is still open.
            if (this.currentPopup != null)
                HidePopup();
        }
        #endregion

        /// <summary>
        /// Flips the visibility rather than setting it, and acts on the frame's current page, which
        /// may differ from this one.
        /// </summary>
        private void ToggleAppBarVisibility()
        {
            var frame = Application.Current.RootVisual as Frame;
            if (frame != null && frame.Content is IxmezoApplicationPage)
            {
                var page = frame.Content as IxmezoApplicationPage;
                if (page.ApplicationBar != null)
                    page.ApplicationBar.IsVisible = !page.ApplicationBar.IsVisible;
            }
        }

        /// <summary>
        /// On NowPlaying, a stationToken query value that differs from the stored now-playing
        /// station counts as switching stations. Otherwise, if the background player has a track,
        /// the idle message shows when the tag is non-blank and SessionHelper allows it, and the
        /// pending flag is cleared when it doesn't. A station switch also clears the flag, errors
        /// are swallowed, and the interaction is recorded in every case.
        /// </summary>
        private void CheckShowIdleMessage(NavigationEventArgs e)
        {
            // don't show the idle message if we're navigating to the now playing screen for a different station
            // because the user is starting an explicit player action themselves
            try
            {
                var navigatingToDifferentStation = false;

                // check if this is the NowPlaying view already first
                if (this is NowPlaying)
                {
                    var currentStation = SessionHelper.ReadNowPlayingStationId();

                    string navigatingToStation = null;
                    if (this.NavigationContext.QueryString.ContainsKey("stationToken"))
                        navigatingToStation = this.NavigationContext.QueryString["stationToken"];

                    if (!String.IsNullOrEmpty(navigatingToStation) && navigatingToStation != currentStation)
                        navigatingToDifferentStation = true;
                }

                // check if there are any music players running
                if (!navigatingToDifferentStation && Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.SafeTryGetAudioTrack() != null)
                {
                    // Read directly from the player after SafeTryGetAudioTrack returned a track.
                    var tag = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track.Tag;
                    if (!String.IsNullOrWhiteSpace(tag) && SessionHelper.ShouldShowIdleMessage())
                        App.ShowIdleMessage();
                    else
                        SessionHelper.ClearShowIdleMessage();
                }
                else if (navigatingToDifferentStation)
                {
                    // as we're explicitly starting a new player function, remove the ability to raise
                    // the message
                    SessionHelper.ClearShowIdleMessage();
                }
            }
            catch { }

            // record the user interaction as they must be actively using the app
            SessionHelper.RecordUserInteraction();
        }

        /// <summary>
        /// Attaches turnstile animations for all four forward and backward, in and out cases.
        /// </summary>
        private void AddPageTransitions()
        {
            var inTransition = new NavigationInTransition();
            var outTransition = new NavigationOutTransition();

            inTransition.Backward = new TurnstileTransition { Mode = TurnstileTransitionMode.BackwardIn };
            inTransition.Forward = new TurnstileTransition { Mode = TurnstileTransitionMode.ForwardIn };
            outTransition.Backward = new TurnstileTransition { Mode = TurnstileTransitionMode.BackwardOut };
            outTransition.Forward = new TurnstileTransition { Mode = TurnstileTransitionMode.ForwardOut };

            TransitionService.SetNavigationInTransition(this, inTransition);
            TransitionService.SetNavigationOutTransition(this, outTransition);
        }
    }
}
