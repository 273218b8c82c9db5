/*
 * Runs the now-playing view for a station on the Windows Phone background audio player. It keeps a
 * newest-first history of DisplayedTrack entries and drives the play, pause, skip, rating,
 * sharing, pinning and new-station commands. It also exposes progress, time and button-state
 * properties for binding. InitializeNowPlaying, or UpdateUI, loads the station through LoadStation
 * and LoadStationData, rebuilds TrackHistory from stored previous tracks plus the player's current
 * track, and starts or closes playback as needed. Two one-second DispatcherTimers run alongside:
 * one turns the player position into TrackProgress, the other polls a stored audio-player error
 * and reacts to it. PlayStateChanged events insert new tracks at index 0 and trim the history to
 * 17 entries, and Unload detaches from the player and from every DisplayedTrack created here.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Ixmezo.CommandBinding;
using Ixmezo.Controls;
using Ixmezo.ImageCaching;
using Ixmezo.Resources;
using Ixmezo.Views;
using Microsoft.Devices;
using System.Windows.Resources;
using System.Linq;

namespace Ixmezo.ViewModels
{
    /// <summary>
    /// Members used here but not declared, such as Session, Model, UiOperations,
    /// RunningOperationCount and ProgressMessage, are inherited from
    /// ModelWhichHostsDisplayedStations or its bases; RunningOperationCount is raised and lowered
    /// in pairs around asynchronous work in this class.
    /// </summary>
    public class NowPlayingViewModel : ModelWhichHostsDisplayedStations
    {
        private ICommand pinStationCommandField;

        private ICommand skipNextCommandField;

        private ICommand playCommandField;

        private ICommand pauseCommandField;

        private ICommand shareStationCommandField;

        private ICommand shareTrackCommandField;

        private ICommand shareOverlayCommandField;

        private ICommand stationSettingsCommandField;

        private ICommand newStationCommandField;

        private ICommand buyCommandField;

        private ICommand bookmarkCommandField;

        private ICommand tiredOfTrackCommandField;

        private ICommand shareEmailCommand;

        private ICommand shareSMSCommand;

        private ICommand shareTwitterCommand;

        private ICommand startStationTrackCommand;

        private ICommand startStationArtistCommand;

        /// <summary>
        /// Newest entry first: index 0 is the track the player is on, or a placeholder with a null
        /// TrackModel while loading. SetTrackHistoryCount trims the list from the end whenever it
        /// grows past 17 entries, and every entry added by AddTrack carries three event
        /// subscriptions that must be removed before the entry is dropped.
        /// </summary>
        private ObservableCollection<DisplayedTrack> trackHistory = new ObservableCollection<DisplayedTrack>();

        /// <summary>
        /// Ticks once a second while started, calling BackgroundAudioTimer_Tick to refresh
        /// TrackProgress, CurrentTime and RemainingTime; UpdateUI also uses its IsEnabled state to
        /// decide whether to subscribe to PlayStateChanged.
        /// </summary>
        private DispatcherTimer backgroundAudioTimer;

        /// <summary>
        /// Ticks once a second while started, calling ErrorCheckTimer_Tick to poll for an
        /// audio-player error stored through SessionHelper; it is stopped again once playback shows
        /// progress above zero.
        /// </summary>
        private DispatcherTimer errorCheckTimer;

        /// <summary>
        /// Raw fraction of the newest track's duration reached by the player, written on every
        /// tick; it can hold Infinity or NaN, which only the TrackProgress getter filters out.
        /// </summary>
        private double trackProgress;

        /// <summary>
        /// Index into TrackHistory of the track shown to the user, where 0 is the current track.
        /// PlayStateChanged writes this field directly and then raises SelectedTrackIndex, which
        /// skips the public setter's button refresh and extra notifications.
        /// </summary>
        private int selectedTrackIndex;

        private bool isPlayerReady;

        private string stationName;

        private Station stationField;

        private Uri backgroundArtworkField;

        private DisplayedStation displayedStationField;

        private bool isTrackLoading;

        private Popup sharePopup;

        private Popup shareOptionsPopup;

        private Popup startStationPopup;

        /// <summary>
        /// Set when InitializeNowPlaying reattaches to the station already stored as now playing,
        /// so the first Stopped event that follows is swallowed instead of being treated as a
        /// failure. It is cleared by the first event with any other state.
        /// </summary>
        private bool ignoreStopped;

        private bool isSharingStation;

        private IBackgroundAudioPlayer backgroundAudioPlayer;

        /// <summary>
        /// True from the moment a skip is requested, by SkipNextCommand or by
        /// DisplayedTrack_OperationCompleted, until the player next reports Playing; it makes
        /// repeated skip taps return early.
        /// </summary>
        private bool skipping;

        private bool showLoadingIndicator;

        private bool enablePlayPauseButton;

        private bool enableRatingButtons;

        private bool enableForwardButton;

        /// <summary>
        /// True while the player reports Playing but the position has not moved since the previous
        /// tick; it feeds the loading indicator in UpdateButtonAvailability.
        /// </summary>
        private bool isTrackBuffering;

        /// <summary>
        /// The popups are optional and can also be assigned later through their properties. Both
        /// timers are created and wired here but not started; UpdateUI, InitializeNowPlaying,
        /// PlayStateChanged and the error-check helpers start them.
        /// </summary>
        public NowPlayingViewModel(IUiOperations navigation, ISessionManager session, IIxmezoModel model, IBackgroundAudioPlayer backgroundAudioPlayer, Popup sharePopup = null, Popup shareOptionsPopup = null, Popup startStationPopup = null)
            : base(navigation, session, model)
        {
            this.sharePopup = sharePopup;
            this.shareOptionsPopup = shareOptionsPopup;
            this.startStationPopup = startStationPopup;
            this.backgroundAudioPlayer = backgroundAudioPlayer;
            if (this.backgroundAudioTimer == null)
            {
            	this.backgroundAudioTimer = new DispatcherTimer();
            	this.backgroundAudioTimer.Interval = TimeSpan.FromMilliseconds(1000.0);
            	this.backgroundAudioTimer.Tick += new EventHandler(this.BackgroundAudioTimer_Tick);
            }
            if (this.errorCheckTimer == null)
            {
            	this.errorCheckTimer = new DispatcherTimer();
            	this.errorCheckTimer.Interval = TimeSpan.FromMilliseconds(1000.0);
            	this.errorCheckTimer.Tick += new EventHandler(this.ErrorCheckTimer_Tick);
            }
        }

        /// <summary>
        /// Raised with null event arguments when a skip request completes, that is, the first time
        /// the player reports Playing while the skipping flag is set.
        /// </summary>
        public event EventHandler SelectedTrackChanged;

        public bool ShowLoadingIndicator
        {
            get
            {
                return this.showLoadingIndicator;
            }

            private set
            {
                this.SetProperty<bool>(ref this.showLoadingIndicator, value, "ShowLoadingIndicator");
            }
        }

        public Popup SharePopup
        {
            get
            {
                return this.sharePopup;
            }

            set
            {
                this.sharePopup = value;
                this.OnPropertyChanged("SharePopup");
            }
        }

        public Popup ShareOptionsPopup
        {
            get
            {
                return this.shareOptionsPopup;
            }

            set
            {
                this.shareOptionsPopup = value;
                this.OnPropertyChanged("ShareOptionsPopup");
            }
        }

        public Popup StartStationPopup
        {
            get
            {
                return this.startStationPopup;
            }

            set
            {
                this.startStationPopup = value;
                this.OnPropertyChanged("StartStationPopup");
            }
        }

        public IBackgroundAudioPlayer BackgroundAudioPlayer
        {
            get
            {
                return this.backgroundAudioPlayer;
            }
        }

        /// <summary>
        /// QuickMix stations get the shuffle-settings label and every other station, or no station,
        /// gets the add-variety label; the Station setter raises a change for this text.
        /// </summary>
        public string StationSettingsText
        {
            get
            {
                if (this.Station != null && this.Station.IsQuickMix)
                {
                    return AppResources.NowPlaying_AppBarShuffleSettings;
                }

                return AppResources.NowPlaying_AppBarAddVariety;
            }
        }

        public ObservableCollection<DisplayedTrack> TrackHistory
        {
            get
            {
                return this.trackHistory;
            }

            set
            {
                this.trackHistory = value;
            }
        }

        /// <summary>
        /// The setter recomputes button availability on every write, so toggling loading also
        /// updates the loading indicator and the play, forward and rating buttons.
        /// </summary>
        public bool IsTrackLoading
        {
            get
            {
                return this.isTrackLoading;
            }

            set
            {
                this.isTrackLoading = value;
                this.OnPropertyChanged("IsTrackLoading");
                this.UpdateButtonAvailability();
            }
        }

        public bool EnableForwardButton
        {
            get
            {
                return this.enableForwardButton;
            }

            private set
            {
                this.SetProperty<bool>(ref this.enableForwardButton, value, "EnableForwardButton");
            }
        }

        public bool EnableRatingButtons
        {
            get
            {
                return this.enableRatingButtons;
            }

            private set
            {
                this.SetProperty<bool>(ref this.enableRatingButtons, value, "EnableRatingButtons");
            }
        }

        public bool EnablePlayPauseButton
        {
            get
            {
                return this.enablePlayPauseButton;
            }

            private set
            {
                this.SetProperty<bool>(ref this.enablePlayPauseButton, value, "EnablePlayPauseButton");
            }
        }

        public bool IsSharingStation
        {
            get
            {
                return this.isSharingStation;
            }

            set
            {
                this.isSharingStation = value;
                this.OnPropertyChanged("IsSharingStation");
            }
        }

        public bool IsPlayerReady
        {
            get
            {
                return this.isPlayerReady;
            }

            set
            {
                this.isPlayerReady = value;
                this.OnPropertyChanged("IsPlayerReady");
            }
        }

        /// <summary>
        /// False only when the newest history entry is an advertisement; an empty history reads as
        /// playing.
        /// </summary>
        public bool IsTrackPlaying
        {
            get
            {
                if (this.TrackHistory.Count > 0 && this.TrackHistory[0].IsAd)
                {
                    return false;
                }
                
            	return true;
            }
        }

        /// <summary>
        /// Paused and Stopped both read as paused. When reading PlayerState throws
        /// InvalidOperationException the getter also returns true, so the UI then offers Play.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                try
                {
                    return this.BackgroundAudioPlayer.PlayerState == PlayState.Paused || this.BackgroundAudioPlayer.PlayerState == PlayState.Stopped;
                }
                catch (InvalidOperationException)
                {
                    // BackgroundAudioPlayer currently running in a different process
                }
            	
                return true;
            }
        }

        public string StationName
        {
            get
            {
                return this.stationName;
            }

            set
            {
                this.stationName = value;
                this.OnPropertyChanged("StationName");
            }
        }

        public int SelectedTrackIndex
        {
            get
            {
                return this.selectedTrackIndex;
            }

            // Besides storing the index, the setter recomputes button availability and raises
            // change notifications for every property derived from the selected entry. UpdateUI
            // assigns the field's own value back through here just to force those refreshes.
            set
            {
                this.selectedTrackIndex = value;
                this.OnPropertyChanged("SelectedTrackIndex");
                this.UpdateButtonAvailability();
                this.NotifyPropertyChanged<DisplayedTrack>(() => SelectedTrack);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoaded);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAd);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic);
                this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
            }
        }

        /// <summary>
        /// Returns null when the index points past the end, for example index 0 on an empty
        /// history.
        /// </summary>
        public DisplayedTrack SelectedTrack
        {
            get
            {
                if (this.TrackHistory.Count > this.SelectedTrackIndex)
                {
                    return this.TrackHistory[this.SelectedTrackIndex];
                }
                
                return null;
            }
        }

        public bool IsSelectedTrackLoaded
        {
            get
            {
                // Loaded means the selected entry exists and has a TrackModel; the placeholder
                // added while loading has a null TrackModel and so reads as not loaded.
                return this.TrackHistory.Count > this.SelectedTrackIndex && this.TrackHistory[this.SelectedTrackIndex].TrackModel != null;
            }
        }

        public bool IsSelectedTrackLoadedAndNotAd
        {
            get
            {
                return this.TrackHistory.Count > this.SelectedTrackIndex && this.TrackHistory[this.SelectedTrackIndex].TrackModel != null && !this.TrackHistory[this.SelectedTrackIndex].IsAd;
            }
        }

        public bool IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner
        {
            get
            {
                return this.IsSelectedTrackLoadedAndNotAd && this.IsNotRunningInKidsCorner();
            }
        }

        public bool IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic
        {
            get
            {
                // Requires a station that is QuickMix or allows adding music, plus a loaded,
                // non-advertisement selected track outside Kid's Corner; a null Station gives
                // false.
                if (this.Station != null && (this.Station.IsQuickMix || this.Station.AllowAddMusic) && this.IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner)
                {
                    return true;
                }
                
                return false;
            }
        }

        public bool CanPinThisStation
        {
            get
            {
                // Pinning needs all of: not running in Kid's Corner, a DisplayedStation that
                // reports CanPin, and a loaded selected track that is not an advertisement.
                if (this.IsNotRunningInKidsCorner())
                {
                    DisplayedStation stn = this.DisplayedStation;
                    if (stn != null && stn.CanPin() && this.IsSelectedTrackLoadedAndNotAd)
                    {
                        return true;
                    }
                }
            	
                return false;
            }
        }

        public ICommand PinStationCommand
        {
            get
            {
                // Commands are created on first read and cached in their backing field, so
                // bindings get the same instance each time; pinning delegates to the
                // DisplayedStation's own pin command through PinStation.
                return this.pinStationCommandField ?? (this.pinStationCommandField = new DelegateCommand((object param) =>
                {
                    this.PinStation();
                }));
            }
        }

        public ICommand ShareStationCommand
        {
            get
            {
                // Unlike most commands here, this one is built anew on each read. It records that
                // the station, not the track, is being shared before opening the share-options
                // popup; the email, SMS and Twitter commands later read that flag.
                this.shareStationCommandField = new DelegateCommand((object param) =>
                {
                    this.IsSharingStation = true;
                    this.OpenPopup(this.shareOptionsPopup);
                });
                return this.shareStationCommandField;
            }
        }

        public ICommand ShareTrackCommand
        {
            get
            {
                // Same as ShareStationCommand but clears the flag, so the share commands then
                // share the selected track rather than the station.
                this.shareTrackCommandField = new DelegateCommand((object param) =>
                {
                    this.IsSharingStation = false;
                    this.OpenPopup(this.shareOptionsPopup);
                });
                return this.shareTrackCommandField;
            }
        }

        public ICommand ShareOverlayCommand
        {
            get
            {
                return this.shareOverlayCommandField ?? (this.shareOverlayCommandField = new DelegateCommand((object param) =>
                {
                    this.OpenPopup(this.sharePopup);
                }));
            }
        }

        public ICommand SkipNextCommand
        {
            get
            {
                // A skip needs the session to allow one more skip on this station and a
                // non-advertisement selected track; otherwise the skip-limit message is shown. Any
                // exception, for example from a null SelectedTrack, is swallowed and the tap does
                // nothing.
                return this.skipNextCommandField ?? (this.skipNextCommandField = new DelegateCommand((object param) =>
                {
                    try
                    {
                    	{
                    		// This runs on the UI thread, so a second quick tap finds the skipping
                    		// flag already set.
                    		if (this.Session.CanUserSkip(this.StationId) && !this.SelectedTrack.IsAd)
                    		{
                    			if (this.skipping)
                    			{
                    				return;
                    			}
                    			
                    			this.skipping = true;

                    			// Setting IsTrackLoading before SkipNext shows the loading
                    			// indicator and disables buttons until the player reports Playing,
                    			// which also clears the skipping flag.
                    			if (!this.IsInFlightMode())
                    			{
                    				this.IsTrackLoading = true;
                    				this.BackgroundAudioPlayer.SkipNext();
                    			}
                    			else
                    			{
                    				// Without a network the flag is cleared at once, because no
                    				// Playing event will arrive to clear it, so a later tap can
                    				// try again.
                    				this.skipping = false;
                    				Deployment.Current.Dispatcher.BeginInvoke(() =>
                    				{
                    					this.UiOperations.ShowMessage(AppResources.NowPlaying_NetworkErrorMessage);
                    				});
                    			}
                            }
                    		else
                    		{
                    			Deployment.Current.Dispatcher.BeginInvoke(() =>
                    			{
                    				this.UiOperations.ShowMessage(AppResources.Error_ExceededSkipLimit);
                    			});
                    		}
                    	}
                    }
                    catch
                    {

                    }
                }));
            }
        }

        public ICommand PlayCommand
        {
            get
            {
                return this.playCommandField ?? (this.playCommandField = new DelegateCommand((object param) =>
                {
                    try
                    {
                        // Play is refused with a network error message when IsInFlightMode reports
                        // every connection off; exceptions from the player are ignored.
                        if (!this.IsInFlightMode())
                        {
                            this.BackgroundAudioPlayer.Play();
                        }
                        else
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                this.UiOperations.ShowMessage(AppResources.NowPlaying_NetworkErrorMessage);
                            });
                        }
                    }
                    catch
                    {

                    }
                }));
            }
        }

        public ICommand PauseCommand
        {
            get
            {
                return this.pauseCommandField ?? (this.pauseCommandField = new DelegateCommand((object param) =>
                {
                    try
                    {
                        // Pause is sent only when the player has a track and is actually Playing,
                        // so a tap while Paused, Stopped or buffering does nothing.
                        if (this.BackgroundAudioPlayer.Track != null && this.BackgroundAudioPlayer.PlayerState == PlayState.Playing)
                        {
                            this.BackgroundAudioPlayer.Pause();
                        }
                    }
                    catch
                    {

                    }
                }));
            }
        }

        public ICommand NewStationCommand
        {
            get
            {
                return this.newStationCommandField ?? (this.newStationCommandField = new DelegateCommand((object param) =>
                {
                    this.OpenPopup(this.startStationPopup);
                }));
            }
        }

        public ICommand BuyCommand
        {
            get
            {
                return this.buyCommandField ?? (this.buyCommandField = new DelegateCommand((object param) =>
                {
                    // Buying, bookmarking and the tired-of-track action all act on the selected
                    // entry, not necessarily the current track, and do nothing when no entry is
                    // selected.
                    if (this.SelectedTrack != null)
                    {
                        this.SelectedTrack.OpenInXboxMusic();
                    }
                }));
            }
        }

        public ICommand BookmarkCommand
        {
            get
            {
                return this.bookmarkCommandField ?? (this.bookmarkCommandField = new DelegateCommand((object param) =>
                {
                    if (this.SelectedTrack != null)
                    {
                        if (!this.IsInFlightMode())
                        {
                            this.SelectedTrack.Bookmark();
                        }
                        else
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                this.UiOperations.ShowMessage(AppResources.NowPlaying_NetworkErrorMessage);
                            });
                        }
                    }
                }));
            }
        }

        public ICommand TiredOfTrackCommand
        {
            get
            {
                return this.tiredOfTrackCommandField ?? (this.tiredOfTrackCommandField = new DelegateCommand((object param) =>
                {
                    if (this.SelectedTrack != null)
                    {
                        if (!this.IsInFlightMode())
                        {
                            this.SelectedTrack.SleepSong();
                        }
                        else
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                this.UiOperations.ShowMessage(AppResources.NowPlaying_NetworkErrorMessage);
                            });
                        }
                    }
                }));
            }
        }

        public ICommand StationSettingsCommand
        {
            get
            {
                // QuickMix stations go to the shuffle settings page; other stations go to the
                // add-variety page with their token and name; with no Station loaded nothing
                // happens.
                return this.stationSettingsCommandField ?? (this.stationSettingsCommandField = new DelegateCommand((object param) =>
                {
                    if (this.Station != null && this.Station.IsQuickMix)
                    {
                        this.NowNavigateTo(SettingsShuffle.Path);
                    }
                    else if (this.Station != null)
                    {
                        this.NowNavigateTo(AddVariety.Path(this.Station.StationToken, this.Station.Name));
                    }
                }));
            }
        }

        public Uri BackgroundArtwork
        {
            get
            {
                return this.backgroundArtworkField;
            }

            set
            {
                this.backgroundArtworkField = value;
                this.OnPropertyChanged("BackgroundArtwork");
            }
        }

        public Station Station
        {
            get
            {
                return this.stationField;
            }

            // The value must not be null, since ArtUrl is read from it. Clearing
            // displayedStationField makes DisplayedStation rebuild its wrapper for the new station
            // on next read, and an empty ArtUrl clears BackgroundArtwork.
            set
            {
                this.stationField = value;
                this.displayedStationField = null;
                if (!string.IsNullOrEmpty(value.ArtUrl))
                {
                    this.BackgroundArtwork = new Uri(value.ArtUrl);
                }
                else
                {
                    this.BackgroundArtwork = null;
                }

                this.OnPropertyChanged("Station");
                this.NotifyPropertyChanged<string>(() => StationSettingsText);
                this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic);
            }
        }

        public ICommand ShareEmailCommand
        {
            get
            {
                // The popup is hidden first and the share call is queued on the dispatcher to run
                // on a later pass; IsSharingStation, set by the share-station or share-track
                // command, chooses what is shared.
                return this.shareEmailCommand ?? (this.shareEmailCommand = new DelegateCommand((object param) =>
                {
                    this.UiOperations.HidePopup();
                    Deployment.Current.Dispatcher.BeginInvoke(() => this.SelectedTrack.ShareEmail(this.IsSharingStation));
                }));
            }
        }

        public ICommand ShareSMSCommand
        {
            get
            {
                return this.shareSMSCommand ?? (this.shareSMSCommand = new DelegateCommand((object param) =>
                {
                    this.UiOperations.HidePopup();
                    Deployment.Current.Dispatcher.BeginInvoke(() => this.SelectedTrack.ShareSMSAction(this.IsSharingStation));
                }));
            }
        }

        public ICommand ShareTwitterCommand
        {
            get
            {
                return this.shareTwitterCommand ?? (this.shareTwitterCommand = new DelegateCommand((object param) =>
                {
                    this.UiOperations.HidePopup();
                    Deployment.Current.Dispatcher.BeginInvoke(() => this.SelectedTrack.ShareOtherAction(this.IsSharingStation));
                }));
            }
        }

        public ICommand StartStationTrackCommand
        {
            get
            {
                // Hides the popup, then asks the selected entry to create a new station from the
                // song; the artist variant below passes "artist" instead.
                return this.startStationTrackCommand ?? (this.startStationTrackCommand = new DelegateCommand((object param) =>
                {
                    this.UiOperations.HidePopup();
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (this.SelectedTrack != null)
                        {
                            this.SelectedTrack.CreateNewStation("song");
                        }
                    });
                }));
            }
        }

        public ICommand StartStationArtistCommand
        {
            get
            {
                return this.startStationArtistCommand ?? (this.startStationArtistCommand = new DelegateCommand((object param) =>
                {
                    this.UiOperations.HidePopup();
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (this.SelectedTrack != null)
                        {
                            this.SelectedTrack.CreateNewStation("artist");
                        }
                    });
                }));
            }
        }

        /// <summary>
        /// Key for session storage, skip checks and station loading; Unload sets it to null, and
        /// InitializeNowPlaying or the navigation setup must assign it before UpdateUI can reload
        /// anything.
        /// </summary>
        public string StationId { get; set; }

        public double TrackProgress
        {
            get
            {
                // Infinity or NaN from a zero duration and any value during loading read as 0.
                if (!this.IsTrackLoading && !double.IsInfinity(this.trackProgress) && !double.IsNaN(this.trackProgress))
                {
                    return this.trackProgress;
                }
                
                return 0.0;
            }
            
            // Every write refreshes CurrentTime and RemainingTime, but button availability is
            // recomputed only at the edges: when progress becomes 0, or moves from 0 to a positive
            // value.
            set
            {
                double previous = this.trackProgress;
                this.trackProgress = value;

                this.OnPropertyChanged("TrackProgress");
                // For example, ticks giving 0.0, 0.01, 0.02 run UpdateButtonAvailability on the
                // first two writes only, which keeps the per-second tick from recomputing buttons
                // each time.
                if (this.trackProgress == 0.0 || (previous == 0.0 && this.trackProgress > 0.0))
                {
                    this.UpdateButtonAvailability();
                }

                this.NotifyPropertyChanged<string>(() => this.CurrentTime);
                this.NotifyPropertyChanged<string>(() => this.RemainingTime);
            }
        }

        /// <summary>
        /// Shows the player position as minutes and seconds, for example 3 min 7 s gives "03:07";
        /// TimeSpan.Minutes is the 0 to 59 component, so hours are not shown. While loading, with
        /// no track, or when the player throws, the result is an empty string.
        /// </summary>
        public string CurrentTime
        {
            get
            {
                try
                {
                    if (!this.IsTrackLoading && this.BackgroundAudioPlayer.Track != null)
                    {
                        try
                        {
                            return string.Format("{0:00}:{1:00}", this.BackgroundAudioPlayer.Position.Minutes, this.BackgroundAudioPlayer.Position.Seconds);
                        }
                        catch (SystemException)
                        {
                            // May not be able to determine CurrentTime yet, so just catch and return Empty string if it happens
                        }
                    }
                }
                catch (Exception)
                {

                }
                
            	return string.Empty;
            }
        }

        /// <summary>
        /// Duration comes from the newest history entry and falls back to the player track's own
        /// duration when that entry reports zero. The result is empty while loading, with an empty
        /// history, a null duration, no player track or any exception.
        /// </summary>
        public string RemainingTime
        {
            get
            {
                try
                {
                    if (!this.IsTrackLoading && this.TrackHistory.Count > 0 && this.TrackHistory[0].Duration != null && this.BackgroundAudioPlayer.Track != null)
                    {
                        TimeSpan duration = this.TrackHistory[0].Duration.Value;

                        if (duration == TimeSpan.Zero)
                        {
                            duration = this.BackgroundAudioPlayer.Track.Duration;
                        }
                        
                        TimeSpan remainingTime = duration - (this.BackgroundAudioPlayer.Position);
                        // For example, a 3:00 duration at position 1:10.5 leaves 1:49.5 and shows
                        // "-01:49"; once the position passes the duration each negative component
                        // is clamped, giving "-00:00".
                        return string.Format("-{0:00}:{1:00}", Math.Max(0, remainingTime.Minutes), Math.Max(0, remainingTime.Seconds));
                    }
                }
                catch
                {

                }
                
            	return string.Empty;
            }
        }

        /// <summary>
        /// Built lazily from the current Station and cached until the Station setter clears it;
        /// null whenever no Station is loaded.
        /// </summary>
        public DisplayedStation DisplayedStation
        {
            get
            {
                if (this.Station != null)
                {
                    if (this.displayedStationField == null)
                    {
                        this.displayedStationField = new DisplayedStation(this, this.Station, this.BackgroundAudioPlayer, true);
                    }
                    
                    return this.displayedStationField;
                }
            	
                return null;
            }
        }

        /// <summary>
        /// True only when not loading, the first history entry is selected, and the player is
        /// Playing, Paused or Stopped; any exception from the player gives false. It gates the
        /// play/pause and forward buttons.
        /// </summary>
        private bool IsCurrentTrackSelected
        {
            get
            {
                try
                {
                    return !this.IsTrackLoading && this.SelectedTrackIndex == 0 && (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing || this.BackgroundAudioPlayer.PlayerState == PlayState.Paused || this.BackgroundAudioPlayer.PlayerState == PlayState.Stopped);
                }
                catch
                {
                	
                }
            	
                return false;
            }
        }

        /// <summary>
        /// Compares the current Kid's Corner state with the value cached in App.IsNotInKidsCorner,
        /// stores the new value and returns true only when it changed; a second call with no change
        /// returns false.
        /// </summary>
        public bool KidsCornerChanged()
        {
            bool isNotInKidsCorner = this.IsNotRunningInKidsCorner();
            if (isNotInKidsCorner != App.IsNotInKidsCorner)
            {
                App.IsNotInKidsCorner = isNotInKidsCorner;
                return true;
            }

            return false;
        }

        public string NowPlayingStationToken()
        {
            return this.Session.ReadNowPlayingStationId();
        }

        /// <summary>
        /// Rebuilds the view from the player and stored session. The operation count is raised for
        /// the whole call so a progress indicator can show while it runs, and lowered at the end.
        /// </summary>
        public void UpdateUI()
        {
            this.RunningOperationCount += 1;
            // A stopped timer stands for "not yet attached": subscribing to PlayStateChanged only
            // when the timer is off keeps the handler from being added twice, and the immediate
            // tick fills progress before the first second passes.
            if (this.backgroundAudioTimer != null && !this.backgroundAudioTimer.IsEnabled)
            {
                this.BackgroundAudioPlayer.PlayStateChanged += new EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
                this.BackgroundAudioTimer_Tick(null, null);
                this.backgroundAudioTimer.Start();
            }
            
            if (this.TrackHistory != null && this.TrackHistory.Count > 0)
            {
                foreach (DisplayedTrack track in this.TrackHistory)
                {
                    // Handlers are removed from each entry before clearing, so discarded
                    // DisplayedTrack objects no longer call back into this view model.
                    track.OperationStarted -= new System.EventHandler<string>(this.DisplayedTrack_OperationStarted);
                    track.OperationCompleted -= new System.EventHandler<bool[]>(this.DisplayedTrack_OperationCompleted);
                    track.NewStationCreated -= new System.EventHandler<string[]>(this.DisplayedTrack_NewStationCreated);
                }
                
                this.TrackHistory.Clear();
            }

            // With no track in the player but a known station, playback is started fresh. The
            // station session is written first only when nothing is stored yet as now playing, and
            // the returned task is not awaited.
            if (this.BackgroundAudioPlayer.Track == null && StationName != null && StationId != null)
            {
                string backgroundArtwork = this.BackgroundArtwork != null ? this.BackgroundArtwork.ToString() : string.Empty;
                
                if (string.IsNullOrEmpty(RalroZa.Helpers.SessionHelper.ReadNowPlayingStationId()))
                {
                    RalroZa.Helpers.SessionHelper.WriteStationSessionToIsolatedStorage(this.StationId, this.StationName, backgroundArtwork, !this.IsNotRunningInKidsCorner());
                }

                this.InitializeNowPlaying(this.StationId, this.StationName);
            }
            else
            {
                // Otherwise history is rebuilt from the stored previous tracks, appended
                // oldest-last in stored order, and the player's current track goes in front.
                var previousTracks = this.Session.ReadPreviousTracksFromIsolatedStorage(this.StationId);
                if (previousTracks != null && this.TrackHistory != null && previousTracks.Any())
                {
                    for (int i = 0; i <= previousTracks.Count() - 1; i++)
                    {
                        this.AddTrack(previousTracks.ToList()[i], false);
                    }
                }
                
                if (this.BackgroundAudioPlayer.Track != null)
                {
                    // The current track is inserted only when history is empty or the newest
                    // entry's Source differs from the player's; AddTrack also skips tracks already
                    // matched in the list.
                    if (this.TrackHistory.Any() == false || (this.TrackHistory.Any() && this.TrackHistory[0].TrackModel.Source != this.BackgroundAudioPlayer.Track.Source))
                    {
                        this.AddTrack(this.BackgroundAudioPlayer.Track, true);
                    }

                    this.IsPlayerReady = true;
                    this.IsTrackLoading = false;
                }
                else
                {
                    // With no player track a placeholder entry with a null model is inserted at
                    // the front and the player is marked not ready.
                    this.AddTrack(null, true);
                    this.IsPlayerReady = false;
                }
                
                if (this.TrackHistory.Count > 17)
                {
                    this.SetTrackHistoryCount();
                }
            }

            // An index left from before the rebuild may now point past the end, so it is reset to
            // 0; otherwise the same value is reassigned so the setter refreshes buttons and
            // notifications.
            if (this.TrackHistory.Count <= this.SelectedTrackIndex)
            {
                this.SelectedTrackIndex = 0;
            }
            else
            {
                this.SelectedTrackIndex = this.selectedTrackIndex;
            }

            this.NotifyPropertyChanged<DisplayedTrack>(() => SelectedTrack);
            this.NotifyPropertyChanged<bool>(() => IsPlayerReady);
            this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
            this.NotifyPropertyChanged<bool>(() => IsPaused);
            this.BackgroundAudioTimer_Tick(null, null);
            this.RunningOperationCount -= 1;
        }

        /// <summary>
        /// Drops entries from the end, which are the oldest, until 17 remain. For example, 19
        /// entries lose indices 18 and 17, leaving indices 0 to 16, and each removed entry is
        /// unsubscribed first.
        /// </summary>
        public void SetTrackHistoryCount()
        {
            while (this.TrackHistory.Count > 17)
            {
                this.TrackHistory[this.TrackHistory.Count - 1].OperationStarted -= this.DisplayedTrack_OperationStarted;
                this.TrackHistory[this.TrackHistory.Count - 1].OperationCompleted -= this.DisplayedTrack_OperationCompleted;
                this.TrackHistory[this.TrackHistory.Count - 1].NewStationCreated -= this.DisplayedTrack_NewStationCreated;
                this.TrackHistory.RemoveAt(this.TrackHistory.Count - 1);
            }
        }

        /// <summary>
        /// Detaches from the player and stops both timers, so nothing updates this view model
        /// afterwards. StationId is cleared, and all history entries are unsubscribed and removed.
        /// </summary>
        public void Unload()
        {
            this.ProgressMessage = string.Empty;
            this.RunningOperationCount = 0;
            this.BackgroundAudioPlayer.PlayStateChanged -= new System.EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
            this.StationId = null;
            if (this.backgroundAudioTimer != null && this.backgroundAudioTimer.IsEnabled)
            {
                this.backgroundAudioTimer.Stop();
            }
            
            this.StopErrorCheckTimer();
            
            foreach (DisplayedTrack track in this.TrackHistory)
            {
                track.OperationStarted -= new System.EventHandler<string>(this.DisplayedTrack_OperationStarted);
                track.OperationCompleted -= new System.EventHandler<bool[]>(this.DisplayedTrack_OperationCompleted);
                track.NewStationCreated -= new System.EventHandler<string[]>(this.DisplayedTrack_NewStationCreated);
            }
            
            this.TrackHistory.Clear();
        }

        /// <summary>
        /// Like Unload but only resets progress state and empties the history; the player
        /// subscription, StationId and both timers are left as they are.
        /// </summary>
        public void UnloadTracks()
        {
            this.ProgressMessage = string.Empty;
            this.RunningOperationCount = 0;
            
            foreach (DisplayedTrack track in this.TrackHistory)
            {
                track.OperationStarted -= new System.EventHandler<string>(this.DisplayedTrack_OperationStarted);
                track.OperationCompleted -= new System.EventHandler<bool[]>(this.DisplayedTrack_OperationCompleted);
                track.NewStationCreated -= new System.EventHandler<string[]>(this.DisplayedTrack_NewStationCreated);
            }
            
            this.TrackHistory.Clear();
        }

        public void ClosePopup()
        {
            this.UiOperations.HidePopup();
        }

        /// <summary>
        /// Any open popup is hidden first, so at most one of the share, share-options or
        /// start-station popups is shown at a time.
        /// </summary>
        public void OpenPopup(Popup popUp)
        {
            this.UiOperations.HidePopup();
            this.UiOperations.ShowPopup(popUp);
        }

        /// <summary>
        /// The returned task completes only when LoadStation runs its callback, which happens after
        /// a successful load, or at once when the station is already loaded. Error paths inside
        /// LoadStation do not run the callback. RegisterBackgroundPlayerEvents is called on every
        /// entry.
        /// </summary>
        public Task InitializeNowPlaying(string stationId, string nameOfStation)
        {
            var completionSource = new TaskCompletionSource<bool>();
            
            App.RegisterBackgroundPlayerEvents();
            
        	this.StationId = stationId;
            this.TrackHistory.Clear();
            
            string nowPlaying = this.NowPlayingStationToken();
            // This branch reattaches to the station already stored as now playing, keeping its
            // playback; the other branch replaces whatever was playing with the requested station.
            if (stationId == nowPlaying)
            {
                AudioTrack track = null;
                try
                {
                    track = this.BackgroundAudioPlayer.Track;
                }
                catch
                {
                    // This is necessary in some cases when the application is coming out of an inactive state ... the BackgroundAudioPlayer is running in
                    // a different thread and thus may be locking up the tracks.  Leave it to the GC to get rid of the object.
                    try
                    {
                        Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
                    }
                    catch {}
                }

                // The player may report Stopped right after reattaching; with this flag set, that
                // event only starts the error check instead of being handled as a stop.
                this.ignoreStopped = true;
                this.LoadPreviousTracks(track);
                // A missing player track means the stream is still starting, so the view stays in
                // the loading state and the player is not marked ready.
                this.IsTrackLoading = track == null;
                this.IsPlayerReady = !this.IsTrackLoading;
                this.NotifyPropertyChanged<DisplayedTrack>(() => SelectedTrack);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoaded);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAd);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic);
                this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
                this.NotifyPropertyChanged<bool>(() => IsPaused);
                this.NotifyPropertyChanged<bool>(() => IsTrackPlaying);
                this.BackgroundAudioTimer_Tick(null, null);

                // Removed first, as UpdateUI may already have subscribed before calling here.
                this.BackgroundAudioPlayer.PlayStateChanged -= new System.EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
                this.BackgroundAudioPlayer.PlayStateChanged += new System.EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
                try
                {
                    if (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing)
                    {
                        this.backgroundAudioTimer.Start();
                    }
                }
                catch {}

                // The station is fetched only when none is loaded yet; otherwise LoadStation runs
                // the callback at once.
                bool loadStation = this.Station == null;
                this.LoadStation(loadStation, () =>
                {
                    this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
                    if (string.IsNullOrWhiteSpace(this.StationName) && this.Station != null)
                    {
                        this.StationName = this.Station.Name;
                    }
                    
                    try
                    {
                        if (this.BackgroundAudioPlayer.PlayerState != PlayState.Playing)
                        {
                            // Still loading and in neither Paused nor Stopped: the error check is
                            // started and Play is issued. Still loading but Paused or Stopped: the
                            // error check is started and the player is closed.
                            if (this.BackgroundAudioPlayer.PlayerState != PlayState.Paused && this.BackgroundAudioPlayer.PlayerState != PlayState.Stopped && this.IsTrackLoading)
                            {
                                this.StartErrorCheckTimer();

                                try
                                {
                                    this.BackgroundAudioPlayer.Play();
                                }
                                catch {}
                            }
                            else if(this.IsTrackLoading)
                            {
                                this.StartErrorCheckTimer();

                                try
                                {
                                    this.BackgroundAudioPlayer.Close();
                                }
                                catch {}
                            }
                        }
                    }
                    catch {}
                    finally
                    {
                        completionSource.SetResult(true);
                    }
                });
            }
            else if (!string.IsNullOrEmpty(this.StationId))
            {
                // Switching stations: the stored session is deleted, and in Kid's Corner the
                // playlist is also marked for clearing, before the player's track is removed.
                this.Session.DeleteStationSession();

                if (!IsNotRunningInKidsCorner())
                {
                    this.Session.SetShouldClearPlaylist();
                }
                
                try
                {
                    // Clearing the track can throw when the player is held elsewhere; the fallback
                    // closes the shared player instance, and failures there are ignored too.
                    this.BackgroundAudioPlayer.Track = null;
                }
                catch(Exception)
                {
                    try
                    {
                        Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
                    }
                    catch{}
                }
                
                this.Session.DeleteStationSession();
                // Clearing any stored player error keeps the error check from acting on a failure
                // that belongs to the previous station.
                RalroZa.Helpers.SessionHelper.ResetAudioPlayerError();
                this.IsPlayerReady = false;
                this.IsTrackLoading = true;
                this.SelectedTrackIndex = 0;
                this.TrackProgress = 0.0;
                this.NotifyPropertyChanged<DisplayedTrack>(() => SelectedTrack);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoaded);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAd);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner);
                this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic);
                this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
                this.NotifyPropertyChanged<bool>(() => IsPaused);
                this.LoadPreviousTracks(null);
                // A station named "QuickMix" is stored under the localized shuffle name, and
                // artwork is left empty until the station loads and the session is rewritten with
                // the cached artwork path.
                this.Session.WriteStationSessionToIsolatedStorage(this.StationId, this.StationName == "QuickMix" ? AppResources.Shuffle_StationName : this.StationName, string.Empty, !this.IsNotRunningInKidsCorner());
                
                bool loadStation = true;
                this.LoadStation(loadStation, () =>
                {
                    // The error check runs from here on, so a failure reported by the player while
                    // starting the new stream is noticed within about a second.
                    this.StartErrorCheckTimer();
                    // Playback starts only when the loaded station's token differs from the one
                    // read as now playing at the start of this call; either way the task
                    // completes.
                    if (this.Station != null && this.Station.StationToken != nowPlaying)
                    {
                        string artworkUrl = null;
                        if (this.Station != null && this.Station.ArtUrl != null)
                        {
                            artworkUrl = CachedImageWorker.GetCachedFilePath(this.Station.ArtUrl);
                        }
                        
                        bool playFailed = false;
                        this.Session.WriteStationSessionToIsolatedStorage(StationId, !this.Station.IsQuickMix ? this.StationName : AppResources.Shuffle_StationName, artworkUrl, !this.IsNotRunningInKidsCorner());
                        this.BackgroundAudioPlayer.PlayStateChanged -= new System.EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
                        this.BackgroundAudioPlayer.PlayStateChanged += new System.EventHandler(this.BackgroundAudioPlayer_PlayStateChanged);
                        try
                        {
                            this.BackgroundAudioPlayer.Play();
                        }
                        catch
                        {
                            playFailed = true;
                        }

                        // When Play throws, the session written just before is deleted so the
                        // station is not left recorded as now playing.
                        if (playFailed)
                        {
                            RalroZa.Helpers.SessionHelper.DeleteStationSession();
                        }

                        completionSource.SetResult(true);
                    }
                    else
                    {
                        completionSource.SetResult(true);
                    }
                });

                // The main and all-stations views, when they exist, are told at once that the
                // recent and now-playing station changed, without waiting for the load.
                if (App.MainVm != null)
                {
                    App.MainVm.UpdateRecentStations(true);
                }

                if (App.AllStationsVm != null)
                {
                    App.AllStationsVm.RefreshNowPlaying(this.StationId);
                }
            }

            return completionSource.Task;
        }

        /// <summary>
        /// Appends the stored previous tracks in their stored order, then puts the current track in
        /// front unless the newest entry already carries the player's tag. A null currentTrack
        /// always adds a front placeholder.
        /// </summary>
        private void LoadPreviousTracks(AudioTrack currentTrack)
        {
            var previousTracks = this.Session.ReadPreviousTracksFromIsolatedStorage(this.StationId);
            if (previousTracks != null && this.TrackHistory != null)
            {
                foreach (AudioTrack track in previousTracks)
                {
                    this.AddTrack(track, false);
                }
            }

            // "0" stands in when the player has no track or throws, so a tag comparison against it
            // does not match a real entry's tag.
            string currentTag = "0";
            try
            {
                if (this.BackgroundAudioPlayer.Track != null)
                {
                    currentTag = this.BackgroundAudioPlayer.Track.Tag;
                }
            }
            catch {}

            if (currentTrack == null || this.TrackHistory.Count == 0 || this.TrackHistory[0].Tag != currentTag)
            {
                this.AddTrack(currentTrack, true);
            }

            if (this.TrackHistory.Count > 17)
            {
                this.SetTrackHistoryCount();
            }
        }

        /// <summary>
        /// Wraps an AudioTrack, which may be null for a placeholder, in a DisplayedTrack tied to
        /// this station and artwork, and subscribes to its three events. insertAtStart puts it at
        /// index 0 as the newest entry; otherwise it becomes the oldest.
        /// </summary>
        private void AddTrack(AudioTrack track, bool insertAtStart = false)
        {
            if (this.TrackHistory.Count > 0)
            {
                // A track already in history, as judged by each entry's TrackModel.IsTrackMatch,
                // is not added again, so repeated events or restores do not duplicate entries.
                DisplayedTrack existingTrack = this.TrackHistory.Where(t => t.TrackModel.IsTrackMatch(track)).FirstOrDefault();
                if (existingTrack != null)
                {
                    return;
                }
            }
            
            DisplayedTrack displayedTrack = new DisplayedTrack(this, this.UiOperations, this.Session, this.Model, track, this.StationId, this.StationName, this.BackgroundArtwork != null ? this.BackgroundArtwork.AbsoluteUri : null);
            displayedTrack.OperationStarted += new System.EventHandler<string>(this.DisplayedTrack_OperationStarted);
            displayedTrack.OperationCompleted += new System.EventHandler<bool[]>(this.DisplayedTrack_OperationCompleted);
            displayedTrack.NewStationCreated += new System.EventHandler<string[]>(this.DisplayedTrack_NewStationCreated);
            if (insertAtStart)
            {
                this.TrackHistory.Insert(0, displayedTrack);
            }
            else
            {
                this.TrackHistory.Add(displayedTrack);
            }
        }

        /// <summary>
        /// Fetches the station when loadStation is true, otherwise runs the callback at once. On
        /// success the station and display name are set, and LoadStationData runs the callback.
        /// Failures go through retries, sign-in or error handling, and those paths do not run the
        /// callback.
        /// </summary>
        private void LoadStation(bool loadStation, Action callback, int retries = 3)
        {
            if (loadStation)
            {
                this.RunningOperationCount += 1;
                this.Model.StationGetStation(this.StationId, delegate(Exception ex, Station stn)
                {
                    // The model's callback is marshalled onto the UI dispatcher before touching
                    // bound properties, and the operation count raised before the request is
                    // lowered there.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.RunningOperationCount -= 1;
                        if (ex == null && stn != null)
                        {
                            this.Station = stn;
                            if (!this.Station.IsQuickMix)
                            {
                                this.StationName = stn.Name;
                            }
                            else
                            {
                                this.StationName = AppResources.Shuffle_StationName;
                            }

                            if (this.Station.IsQuickMix)
                            {
                                if (App.AllStationsVm == null)
                                {
                                    App.AllStationsVm = new AllStationsViewModel(this.UiOperations, this.Session, this.Model, this.BackgroundAudioPlayer);
                                }

                                if (App.AllStationsVm != null)
                                {
                                    App.AllStationsVm.GetAllStations((exc, stations) =>
                                    {
                                        // Shuffle needs more than two stations in the account;
                                        // with two or fewer, for example a list of 2, the user is
                                        // told and the shuffle station is unpinned, removed and
                                        // left for the main page.
                                        if (stations != null && stations.Count > 2)
                                        {
                                            this.LoadStationData(callback);
                                        }
                                        else
                                        {
                                            this.UiOperations.ShowMessage(AppResources.NowPlaying_ShuffleStationError);
                                            this.Session.DeleteStationSession();
                                            DisplayedStation.RemovePin(this.StationId);
                                            if (App.MainVm != null)
                                            {
                                                App.MainVm.RemoveStation(new DisplayedStation(App.MainVm, this.Station, this.BackgroundAudioPlayer, false));
                                            }
                                            this.UiOperations.NavigateTo(MainPage.Path());
                                        }
                                    });
                                }
                            }
                            else
                            {
                                this.LoadStationData(callback);
                            }
                        }
                        else if (ex != null)
                        {
                            if (ex is System.Net.WebException)
                            {
                                if (retries > 0)
                                {
                                    // display nothing, try again
                                    DispatcherTimer timer = new DispatcherTimer();
                                    // Integer division spaces the retries out: retries 3, 2 and 1
                                    // wait 2, 3 and 6 seconds, so a network failure is retried
                                    // three times over about 11 seconds before the error path
                                    // runs.
                                    timer.Interval = TimeSpan.FromSeconds(6 / retries);
                                    timer.Tick += new EventHandler((object o, EventArgs e) =>
                                    {
                                        timer.Stop();
                                        this.LoadStation(loadStation, callback, retries-1);
                                    });
                                    timer.Start();
                                }
                                else
                                {
                                    // hit our limit, display error
                                    try
                                    {
                                        this.BackgroundAudioPlayer.Track = null;
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // BackgroundAudioPlayer currently running in a different process
                                    }
                                    
                                    this.PerformCommonErrorHandling(ex);
                                }
                            }
                            else if (ex is ServerResponseException)
                            {
                                // Error loading tracks - either no longer signed in, or the station cannot be read
                                
                                if ((ex as ServerResponseException).Response.Code == ErrorCode.StationDoesNotExist && this.StationId != null)
                                {
                                    // A station that no longer exists is unpinned and removed from
                                    // the main list; the code checks below still run for it.
                                    Ixmezo.ViewModels.DisplayedStation.RemovePin(this.StationId);
                                    if (App.MainVm != null)
                                    {
                                        App.MainVm.RemoveStation(this.StationId);
                                    }
                                }
                                // Auth token or clock errors trigger sign-in and then a fresh
                                // LoadStation with the default three retries. Such codes also fall
                                // into the else below, so the common error handling runs as well.
                                if ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                                {
                                    this.SignInUser((success) =>
                                    {
                                        this.LoadStation(loadStation, callback);
                                    }, null);
                                }
                                // An internal error also deletes the stored session and returns to
                                // the main page after the common handling.
                                if ((ex as ServerResponseException).Response.Code == ErrorCode.InternalError)
                                {
                                    this.PerformCommonErrorHandling(ex);
                                    this.Session.DeleteStationSession();
                                    this.UiOperations.NavigateTo(MainPage.Path());
                                }
                                else
                                {
                                    this.PerformCommonErrorHandling(ex);
                                }
                            }
                            else
                            {
                                // Any other exception type is reported and the view navigates
                                // back.
                                this.HandleGenericError(ex);
                                this.UiOperations.GoBack();
                            }
                        }
                    });
                });
            }
            else
            {
                callback();
            }
        }

        /// <summary>
        /// Copies the station name onto every history entry, records the station as recent for the
        /// user, and writes a recent-play entry into the phone's media history. The callback runs
        /// before the asynchronous recent-station call and any image download finish.
        /// </summary>
        private void LoadStationData(Action callback)
        {
            foreach (DisplayedTrack track in this.TrackHistory)
            {
                track.StationName = this.StationName;
            }
            
            // Once the recent-station call returns, with or without an exception, the main and
            // all-stations views are refreshed.
            this.Model.UserAddRecentStation(this.Session.UserId, this.Station, new Action<Exception>((Exception exception) =>
            {
                if (App.MainVm != null)
                {
                    App.MainVm.UpdateRecentStations(true);
                }

                if (App.AllStationsVm != null)
            	{
            		App.AllStationsVm.RefreshNowPlaying(StationId);
            	}
            }));

            MediaHistoryItem historyItem = new MediaHistoryItem();
            historyItem.Title = this.Station.Name;
            historyItem.Source = string.Empty;

            if (!string.IsNullOrEmpty(this.Station.ArtUrl))
            {
                if (CachedImageWorker.IsCached(this.Station.ArtUrl))
                {
                    try
                    {
                        Stream image = CachedImageHelper.GetCachedImageStream(this.Station.ArtUrl);
                        using (image)
                        {
                            // Media history rejects images larger than MaxImageSize, so oversized
                            // station art is replaced by the bundled no-art tile; the stream is
                            // disposed right after WriteRecentPlay.
                            if (image.Length <= MediaHistoryItem.MaxImageSize)
                            {
                                historyItem.ImageStream = image;
                            }
                            else
                            {
                                StreamResourceInfo imgStreamInfo = Application.GetResourceStream(new Uri("Assets/Tiles/NoArtMedium.png", UriKind.Relative));
                                historyItem.ImageStream = imgStreamInfo.Stream;
                            }
                            MediaHistory.Instance.WriteRecentPlay(historyItem);
                        }
                    }
                    catch {}
                }
                else
                {
                    // Art not in the cache is downloaded asynchronously and written to media
                    // history from the response callback; any failure there is swallowed and no
                    // recent-play entry is written.
                    var request = (HttpWebRequest)WebRequest.Create(this.Station.ArtUrl);
                    request.BeginGetResponse(new AsyncCallback(result =>
                    {
                        try
                        {
                            var response = request.EndGetResponse(result);
                            using (var image = response.GetResponseStream())
                            {
                                if (image.Length <= MediaHistoryItem.MaxImageSize)
                                {
                                    historyItem.ImageStream = image;
                                }
                                else
                                {
                                    StreamResourceInfo imgStreamInfo = Application.GetResourceStream(new Uri("Assets/Tiles/NoArtMedium.png", UriKind.Relative));
                                    historyItem.ImageStream = imgStreamInfo.Stream;
                                }
                                MediaHistory.Instance.WriteRecentPlay(historyItem);
                            }
                        }
                        catch {}

                    }), null);
                }
            }
            else
            {
                // Stations without art get the bundled no-art tile.
                try
                {
                    StreamResourceInfo imgStreamInfo = Application.GetResourceStream(new Uri("Assets/Tiles/NoArtMedium.png", UriKind.Relative));
                    historyItem.ImageStream = imgStreamInfo.Stream;
                    MediaHistory.Instance.WriteRecentPlay(historyItem);
                }
                catch {}
            }
         
            callback();
        }

        private void PinStation()
        {
            DisplayedStation stn = this.DisplayedStation;
            if (stn != null)
            {
                stn.PinStationCommand.Execute("notUsed");
            }
        }

        /// <summary>
        /// Runs on every player state change. Stopped is swallowed right after reattaching, each
        /// state updates loading, buttons and timers, and unless a placeholder was just added, a
        /// changed player track tag adds a new entry at the front of history. All
        /// selection-dependent properties are refreshed at the end.
        /// </summary>
        private void BackgroundAudioPlayer_PlayStateChanged(object sender, EventArgs e)
        {
            PlayState playStateForTrack = PlayState.Unknown;
            try
            {
                playStateForTrack = this.BackgroundAudioPlayer.PlayerState;
            }
            catch
            {
                // probably deleted other tracks
                try
                {
                    // When the state cannot be read the player is closed and the handler ends; if
                    // closing also throws, handling continues with PlayState.Unknown.
                    this.BackgroundAudioPlayer.Close();
                    return;
                }
                catch {}
            }
            
            if (playStateForTrack == PlayState.Stopped && ignoreStopped)
            {
                this.StartErrorCheckTimer();
                // ignore initial STOPPED status after navigating to this page
                return;
            }

            // Any state other than that first Stopped ends the grace period, so later Stopped
            // events are handled normally.
            ignoreStopped = false;

            bool updateTrackHistory = false;

            switch (playStateForTrack)
            {
                case PlayState.Unknown:
                {
                    this.NotifyPropertyChanged<bool>(() => IsPaused);
                    break;
                }
                case PlayState.Stopped:
                {
                    // Stopped with no selected token and no player track means nothing is playing
                    // though the station should be: the view goes back to loading and a
                    // placeholder is added unless one is already at the front.
                    if ((this.SelectedTrack == null || string.IsNullOrEmpty(this.SelectedTrack.TrackToken)) && this.BackgroundAudioPlayer.Track == null)
                    {
                        // received message play state is "Stopped" but we both have no tracks and should still be actively playing - 404's
                        this.IsTrackLoading = true;
                        updateTrackHistory = true;
                        if (this.TrackHistory.Count == 0 || this.TrackHistory[0].TrackModel != null)
                        {
                            this.AddTrack(null, true);
                            this.selectedTrackIndex = 0;
                            this.NotifyPropertyChanged<int>(() => SelectedTrackIndex);
                        }
                        
                        this.NotifyPropertyChanged<bool>(() => IsPaused);
                    }

                    this.StartErrorCheckTimer();
                    this.UpdateButtonAvailability();
                    break;
                }
                case PlayState.Playing:
                {
                    // Reaching Playing completes a pending skip, so the flag is cleared and
                    // listeners are told the selected track changed.
                    if (this.skipping)
                    {
                        this.skipping = false;
                        if (this.SelectedTrackChanged != null)
                        {
                            SelectedTrackChanged(this, null);
                        }
                    }
                    
                    if (!this.IsPlayerReady)
                    {
                        this.IsPlayerReady = true;
                    }

                    // Playing restarts the progress timer with an immediate tick, so progress
                    // shows without waiting a second.
                    if (this.backgroundAudioTimer != null)
                    {
                        this.BackgroundAudioTimer_Tick(null, null);
                        this.backgroundAudioTimer.Start();
                    }

                    IsTrackLoading = false;
                    this.NotifyPropertyChanged<bool>(() => IsPaused);
                    break;
                }
                case PlayState.Paused:
                {
                    this.StartErrorCheckTimer();
                    this.NotifyPropertyChanged<bool>(() => IsPaused);
                    break;
                }
                case PlayState.BufferingStarted:
                case PlayState.BufferingStopped:
                case PlayState.TrackReady:
                default:
                {
                    break;
                }
            }
            
            // The player's tag must have at least three '|'-separated parts. Its first part is
            // compared with the selected entry's tag, while the whole tag is compared with the
            // newest entry's tag to decide whether this is a new track.
            if (!updateTrackHistory)
            {
                string currentTag = null;
                AudioTrack track = null;
                try
                {
                    if (this.BackgroundAudioPlayer.Track != null)
                    {
                        track = this.BackgroundAudioPlayer.Track;
                        currentTag = track.Tag;
                    }
                }
                catch {}

                if (!string.IsNullOrEmpty(currentTag))
                {
                    string[] trackMetadata = currentTag.Split("|".ToCharArray());
                    
                    if (trackMetadata.Length >= 3)
                    {
                        if (this.SelectedTrack == null || this.SelectedTrack.Tag != trackMetadata[0])
                        {
                            if (this.TrackHistory != null)
                            {
                                if (this.TrackHistory.Count == 0 || this.TrackHistory[0].Tag != currentTag)
                                {
                                    // Entries beyond index 17 are removed first, keeping at most
                                    // 18; after the new track is inserted, SetTrackHistoryCount
                                    // brings the count down to 17.
                                    for (int i = this.TrackHistory.Count - 1; i > 17; i--)
                                    {
                                        this.TrackHistory[i].OperationStarted -= this.DisplayedTrack_OperationStarted;
                                        this.TrackHistory[i].OperationCompleted -= this.DisplayedTrack_OperationCompleted;
                                        this.TrackHistory[i].NewStationCreated -= this.DisplayedTrack_NewStationCreated;
                                        this.TrackHistory.RemoveAt(i);
                                    }

                                    // A new entry is added when history is empty or the front
                                    // entry is loaded with a different tag; a front placeholder
                                    // with a null model is filled in place with the track instead.
                                    if (this.TrackHistory.Count == 0 || (this.TrackHistory[0].TrackModel != null && this.TrackHistory[0].Tag != currentTag))
                                    {
                                        // An advertisement at the front is dropped rather than
                                        // kept in history when the next track arrives.
                                        if (this.TrackHistory.Count > 0 && this.TrackHistory[0].IsAd)
                                        {
                                            this.TrackHistory[0].OperationStarted -= this.DisplayedTrack_OperationStarted;
                                            this.TrackHistory[0].OperationCompleted -= this.DisplayedTrack_OperationCompleted;
                                            this.TrackHistory[0].NewStationCreated -= this.DisplayedTrack_NewStationCreated;
                                            this.TrackHistory.RemoveAt(0);
                                        }

                                        this.AddTrack(track, true);
                                        if (this.TrackHistory != null && this.TrackHistory.Count > 17)
                                        {
                                            this.SetTrackHistoryCount();
                                        }
                                        
                                        // The new track becomes selected; the field is set
                                        // directly and the notification raised by hand, so the
                                        // setter's other side effects do not run.
                                        this.selectedTrackIndex = 0;
                                        this.NotifyPropertyChanged<int>(() => SelectedTrackIndex);
                                    }
                                    else
                                    {
                                        this.TrackHistory[0].TrackModel = track;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            this.NotifyPropertyChanged<bool>(() => CanPinThisStation);
            this.NotifyPropertyChanged<DisplayedTrack>(() => SelectedTrack);
            this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoaded);
            this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAd);
            this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCorner);
            this.NotifyPropertyChanged<bool>(() => IsSelectedTrackLoadedAndNotAdAndNotInKidsCornerAndAllowAddMusic);
            this.NotifyPropertyChanged<bool>(() => IsTrackPlaying);
        }

        /// <summary>
        /// Shows a modal network-error box; the left button runs the retry callback. Any other
        /// choice clears the player's track, deletes the session and navigates back on the
        /// dispatcher.
        /// </summary>
        private void ShowTryAgain(Action callback)
        {
            if (MessageBoxEx.Show(AppResources.NowPlaying_NetworkErrorMessage, AppResources.NowPlaying_NetworkErrorTitle, AppResources.NowPlaying_NetworkErrorButtonText, string.Empty) == CustomMessageBoxResult.LeftButton)
            {
                callback();
            }
            else
            {
                try
                {
                    this.BackgroundAudioPlayer.Track = null;
                }
                catch (InvalidOperationException)
                {
                    // BackgroundAudioPlayer currently running in a different process
                }
                
                this.Session.DeleteStationSession();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.UiOperations.GoBack();
                });
            }
        }
        
        /// <summary>
        /// Polls the error stored through SessionHelper. Each error is reset and the timer stopped
        /// before handling, so one error is handled once. Code 999 restarts playback, 404 with no
        /// track offers a retry, and anything else deletes the session, reports the error and
        /// navigates back.
        /// </summary>
        private void ErrorCheckTimer_Tick(object sender, EventArgs e)
        {
            RalroZa.Models.ServerErrorResponse errorResponse = RalroZa.Helpers.SessionHelper.ReadAudioPlayerError();
            if (errorResponse != null)
            {
                RalroZa.Helpers.SessionHelper.ResetAudioPlayerError();
                StopErrorCheckTimer();
                if (errorResponse.Code == 999)
                {
                    // try again, can happen when AudioTrack is null
                    try
                    {
                        this.StartErrorCheckTimer();
                        this.BackgroundAudioPlayer.Track = null;
                        this.BackgroundAudioPlayer.Play();
                    }
                    catch (InvalidOperationException)
                    {
                        // BackgroundAudioPlayer currently running in a different process
                    }
                }
                else if (errorResponse.Code == 404 && this.BackgroundAudioPlayer.Track == null)
                {
                    // try again if we've got no track to play
                    this.ShowTryAgain(() =>
                    {
                        // The player's track is checked again because playback may have recovered
                        // while the message box was open.
                        if (this.BackgroundAudioPlayer.Track == null)
                        {
                            try
                            {
                                this.StartErrorCheckTimer();
                                this.BackgroundAudioPlayer.Track = null;
                                this.BackgroundAudioPlayer.Play();
                            }
                            catch (InvalidOperationException)
                            {
                                // BackgroundAudioPlayer currently running in a different process
                            }
                        }
                    });
                }
                else
                {
                    // Maintenance mode is reported with the server's message as a generic error;
                    // every other code is copied into a fresh failed ServerErrorResponse for the
                    // shared handler.
                    this.Session.DeleteStationSession();
                    if (errorResponse.Code == ErrorCode.MaintenanceMode)
                    {
                        this.HandleGenericError(new Exception(errorResponse.Message));
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            this.UiOperations.GoBack();
                        });
                    }
                    else
                    {
                        // let's try to handle all error codes here
                        ServerErrorResponse errRes = new ServerErrorResponse();
                        errRes.Code = errorResponse.Code;
                        errRes.Message = errorResponse.Message;
                        errRes.Status = "fail";
                        HandleGenericErrorResponses(errRes);
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            this.UiOperations.GoBack();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Computes progress only when not loading, the newest entry has a duration, the player has
        /// a track and is Playing, Paused or Stopped; otherwise progress is written as 0. If the
        /// player is held by another process the timer stops, the player is closed and the view
        /// leaves.
        /// </summary>
        private void BackgroundAudioTimer_Tick(object sender, EventArgs e)
        {
            double trackProgress = 0.0;
            try
            {
                if (!this.IsTrackLoading && this.TrackHistory.Count > 0 && this.TrackHistory[0].Duration != null && this.BackgroundAudioPlayer.Track != null)
            	{
            	    if (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing || this.BackgroundAudioPlayer.PlayerState == PlayState.Paused || this.BackgroundAudioPlayer.PlayerState == PlayState.Stopped)
            	    {
            	        TimeSpan position = this.BackgroundAudioPlayer.Position;
            	        // Progress is a fraction, for example 90 000 ms into a 180 000 ms track
            	        // gives 0.5. A zero duration gives Infinity or NaN, which the
            	        // TrackProgress getter turns into 0.
            	        trackProgress = position.TotalMilliseconds / this.TrackHistory[0].Duration.Value.TotalMilliseconds;
            	        DetermineBufferingState(trackProgress);
            	        // Progress above zero shows the stream is playing, so the error check is
            	        // no longer needed and is stopped.
            	        if (trackProgress > 0.0 && this.errorCheckTimer != null && this.errorCheckTimer.IsEnabled)
            	        {
            	            this.errorCheckTimer.Stop();
            	        }
            	    }
            	}
            }
            catch (InvalidOperationException)
            {
                // BackgroundAudioPlayer currently running in a different process
                this.backgroundAudioTimer.Stop();
                
                try
                {
                    this.BackgroundAudioPlayer.Close();
                }
                catch {}

                if (this.UiOperations.CanGoBack())
                {
                    this.UiOperations.GoBack();
                }
                else
                {
                    this.UiOperations.NavigateTo(MainPage.Path());
                }
            }
            catch {}
            
            // Written even after an exception, so a failed read shows zero progress.
            this.TrackProgress = trackProgress;
        }

        /// <summary>
        /// Compares the new progress with the value from the previous tick, which TrackProgress
        /// still holds. For example, 0.25 followed by 0.25 while Playing marks buffering, a later
        /// 0.26 clears it, and any state other than Playing also clears it.
        /// </summary>
        private void DetermineBufferingState(double trackProgress)
        {
            if (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing && TrackProgress == trackProgress && !this.isTrackBuffering)
            {
                this.isTrackBuffering = true;
                this.UpdateButtonAvailability();
            }
            else if (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing && TrackProgress != trackProgress && this.isTrackBuffering)
            {
                this.isTrackBuffering = false;
                this.UpdateButtonAvailability();
            }
            else if (this.BackgroundAudioPlayer.PlayerState != PlayState.Playing && this.isTrackBuffering)
            {
                this.isTrackBuffering = false;
                this.UpdateButtonAvailability();
            }
        }
        
        /// <summary>
        /// Lowers the operation count raised by OperationStarted. With two flags where the first is
        /// true and the sender is the current track, a skip is issued when allowed and the player
        /// is Playing or Paused; the second flag also marks the playlist for clearing.
        /// </summary>
        private void DisplayedTrack_OperationCompleted(object sender, bool[] parameters)
        {
            this.RunningOperationCount -= 1;
            this.ProgressMessage = string.Empty;
            
            bool update = true;
            if (parameters.Length == 2 && parameters[0])
            {
                DisplayedTrack track = sender as DisplayedTrack;
                if (this.TrackHistory.Count > 0 && this.TrackHistory[0] == track && this.Session.CanUserSkip(this.StationId))
                {
                    if (parameters[1])
                    {
                        this.Session.SetShouldClearPlaylist();
                    }
                    
                    if (this.BackgroundAudioPlayer.PlayerState == PlayState.Playing || this.BackgroundAudioPlayer.PlayerState == PlayState.Paused)
                    {
                        // Button refresh is left to the skip, which sets loading state through the
                        // later Playing event.
                        update = false;
                        this.skipping = true;
                        this.BackgroundAudioPlayer.SkipNext();
                    }
                }
            }
            
            if (update)
            {
                this.UpdateButtonAvailability();
            }
        }

        /// <summary>
        /// An empty message keeps the existing progress text; the count is still raised and buttons
        /// recomputed.
        /// </summary>
        private void DisplayedTrack_OperationStarted(object sender, string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                this.ProgressMessage = message;
            }
            
            this.RunningOperationCount += 1;
            this.UpdateButtonAvailability();
        }

        /// <summary>
        /// True only when cellular data, data roaming, network availability and Wi-Fi all report
        /// off; any one of them on gives false.
        /// </summary>
        private bool IsInFlightMode()
        {
            if (!DeviceNetworkInformation.IsCellularDataEnabled && !DeviceNetworkInformation.IsCellularDataRoamingEnabled && !DeviceNetworkInformation.IsNetworkAvailable && !DeviceNetworkInformation.IsWiFiEnabled)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lowers the operation count. Only an array of exactly three strings leads to a navigation
        /// to the new station's now-playing view, with the strings passed in order.
        /// </summary>
        private void DisplayedTrack_NewStationCreated(object sender, string[] args)
        {
            this.RunningOperationCount -= 1;
            if (args.Length == 3)
            {
                this.NowNavigateTo(NowPlaying.Path(args[0], args[1], args[2], true));
            }
        }

        /// <summary>
        /// Derives the loading indicator and the play/pause, forward and rating button states from
        /// loading, buffering, position, selection and whether the current track is an
        /// advertisement. For example, a normal track that is playing and selected shows no
        /// indicator and enables play/pause and forward.
        /// </summary>
        private void UpdateButtonAvailability()
        {
            bool isPositionWithinSong = !this.IsTrackLoading && (this.TrackProgress > 0.0 || this.BackgroundAudioPlayer.Position > TimeSpan.Zero);
            bool isCurrentAdvertisement = this.TrackHistory.Count > 0 && this.TrackHistory[0].IsAd;
            bool isCurrentSelectedTrack = this.IsCurrentTrackSelected;
            
            var selectedTrack = this.SelectedTrack;
            bool isSongRating = false;
            if (selectedTrack != null && !selectedTrack.IsRating)
            {
            	isSongRating = true;
            }

            // An advertisement with no known duration keeps play/pause enabled and shows the
            // indicator only while loading or buffering before any position exists, since progress
            // cannot be computed for it.
            if (isCurrentAdvertisement && this.TrackHistory.Count > 0 && (this.TrackHistory[0].Duration == null || this.TrackHistory[0].Duration.Value.TotalSeconds == 0))
            {
                this.ShowLoadingIndicator = (this.IsTrackLoading || this.isTrackBuffering) && !isPositionWithinSong;
                this.EnablePlayPauseButton = true;
            }
            else
            {
                this.ShowLoadingIndicator = this.IsTrackLoading || !isPositionWithinSong || this.isTrackBuffering;
                this.EnablePlayPauseButton = isCurrentSelectedTrack;
            }

            this.EnableForwardButton = isCurrentSelectedTrack && !isCurrentAdvertisement;
            // Rating needs a non-advertisement current track and a selected entry that is not
            // already rating and allows feedback.
            this.EnableRatingButtons = !isCurrentAdvertisement && isSongRating && this.SelectedTrack.AllowFeedback;
        }

        /// <summary>
        /// Both helpers check IsEnabled first, so repeated calls from state handlers do not restart
        /// or double-stop the timer.
        /// </summary>
        private void StopErrorCheckTimer()
        {
            if (this.errorCheckTimer != null && this.errorCheckTimer.IsEnabled)
            {
                this.errorCheckTimer.Stop();
            }
        }
        
        private void StartErrorCheckTimer()
        {
            if (this.errorCheckTimer != null && !this.errorCheckTimer.IsEnabled)
            {
                this.errorCheckTimer.Start();
            }
        }
    }
}
