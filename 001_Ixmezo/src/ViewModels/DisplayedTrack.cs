/*
 * Wraps one background-audio track as a bindable item and carries out the user's actions on it.
 * Setting TrackModel reads the track's pipe-separated Tag into TrackToken, the feedback flags and
 * ShareLink, and most server actions run only when that token is present. Thumbs up and down,
 * sleep, bookmark, email share and station creation call the model asynchronously, then marshal
 * each result onto the UI dispatcher before touching bound state. On an InvalidAuthToken or
 * TimeOutOfSync response each of them signs the user in and repeats itself. The parent view model
 * holds the shared busy count, the progress text and the common error handling.
 */
namespace Ixmezo.ViewModels
{
    using Microsoft.Phone.BackgroundAudio;
    using Microsoft.Phone.Tasks;
    using Ixmezo.CommandBinding;
    using Ixmezo.Resources;
    using Ixmezo.Views;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;
    using RalroZa.Models;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// The corresponding view model for the <see cref="AudioTrack"/> class.
    /// </summary>
    public class DisplayedTrack : ViewModelBase
    {
        /// <summary>
        /// Backing field for TrackModel; the setter also derives Duration and the tag-based
        /// properties from it.
        /// </summary>
        private AudioTrack trackModelField;

        private ICommand viewTrackInformationCommandField;

        /// <summary>
        /// False until Initialize reads a parseable boolean from tag field 1.
        /// </summary>
        private bool allowFeedbackField = false;

        private ICommand thumbsDownCommandField;

        private ICommand thumbsUpCommandField;

        /// <summary>
        /// Three-state rating flag: Initialize sets it to null whenever the tag has at least three
        /// fields, and true only when field 2 reads 1.
        /// </summary>
        private bool? isFeedbackPositiveField = false;

        /// <summary>
        /// Mirror of the positive flag: true only when tag field 2 reads -1, null when the tag
        /// gives no rating.
        /// </summary>
        private bool? isFeedbackNegativeField = false;

        private string stationNameField;

        /// <summary>
        /// Owning view model. It receives the busy count, progress message and error handling, and
        /// is cast to NowPlayingViewModel for the player and the pin command.
        /// </summary>
        private ViewModelBase parent;

        private TimeSpan? duration;

        /// <summary>
        /// Guard for the thumb commands: set before a feedback request and cleared on the
        /// dispatcher when the reply arrives or no request is sent.
        /// </summary>
        private bool isRating;

        #region Constructors

        /// <summary>
        /// Setting TrackModel last in this sequence means Initialize has already run by the time
        /// StationId, StationName and BackgroundArtwork are assigned. Initialize reads only the
        /// tag, so this order is harmless.
        /// </summary>
        public DisplayedTrack(ViewModelBase parent, IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, AudioTrack audioTrack, string stationId, string stationName, string backgroundArtwork)
            : base(uiOperations, session, model)
        {
            this.parent = parent;
            this.TrackModel = audioTrack;
            this.StationId = stationId;
            this.StationName = stationName;
            this.BackgroundArtwork = backgroundArtwork;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised by the thumb commands with a null message just before feedback is sent.
        /// </summary>
        public event EventHandler<string> OperationStarted;

        /// <summary>
        /// Carries two flags. Feedback success sends both equal to the negation of isPositive,
        /// sleep success sends true then false, and bookmark success and the error paths send false
        /// twice.
        /// </summary>
        public event EventHandler<bool[]> OperationCompleted;

        /// <summary>
        /// Carries the new station's token, name and art URL, in that order.
        /// </summary>
        public event EventHandler<string[]> NewStationCreated;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Assigning null only stores it: Duration, TrackToken and the feedback flags keep the
        /// values from the previous track and no change notifications are raised.
        /// </summary>
        public AudioTrack TrackModel
        {
            get
            {
                return this.trackModelField;
            }

            set
            {
                this.trackModelField = value;
                if (this.trackModelField != null)
                {
                    // The duration comes from the tag first. The track's own Duration is read only
                    // when the tag yields zero seconds.
                    this.Duration = TrackTagHelper.GetDuration(this.trackModelField.Tag);

                    if (this.Duration.Value.TotalSeconds == 0)
                    {
                        try
                        {
                            // Reading Duration from the track can throw when it has no value, so
                            // the catch keeps the tag result in that case.
                            this.Duration = this.trackModelField.Duration;
                        }
                        catch
                        {
                            // Ignore exception if it tries to access empty duration value
                        }
                    }

                    // Notifications go out before Initialize, so bindings re-read the art and text
                    // fields even when the tag is empty and Initialize changes nothing.
                    this.NotifyPropertyChanged<Uri>(() => this.AlbumArt);
                    this.NotifyPropertyChanged<string>(() => this.Title);
                    this.NotifyPropertyChanged<string>(() => this.Artist);
                    this.NotifyPropertyChanged<string>(() => this.Album);
                    this.Initialize();
                }
            }
        }

        public string StationId { get; set; }

        public string StationName
        {
            get
            {
                return this.stationNameField;
            }

            set
            {
                this.stationNameField = value;
                this.OnPropertyChanged("StationName");
            }
        }

        /// <summary>
        /// First pipe-separated tag field, set by Initialize. Feedback, sleep, bookmark and station
        /// creation return without a request while it is null or empty.
        /// </summary>
        public string TrackToken { get; set; }

        /// <summary>
        /// Plain property with no change notification, so a binding reads it only when the whole
        /// item is re-read.
        /// </summary>
        public TimeSpan? Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }

        public string BackgroundArtwork { get; set; }

        /// <summary>
        /// Set only when tag field 3 parses as an absolute URI; otherwise it keeps its previous
        /// value.
        /// </summary>
        public Uri ShareLink { get; set; }

        #region Track Model Properties

        public Uri AlbumArt
        {
            get { return this.TrackModel != null ? this.TrackModel.AlbumArt : null; }
        }

        public string Title
        {
            get { return this.TrackModel != null ? this.TrackModel.Title : null; }
        }

        public string Artist
        {
            get { return this.TrackModel != null ? this.TrackModel.Artist : null; }
        }

        public string Album
        {
            get { return this.TrackModel != null ? this.TrackModel.Album : null; }
        }

        /// <summary>
        /// Writes go through the wrapped track between BeginEdit and EndEdit, as the
        /// background-audio AudioTrack requires for property changes. Setting Tag does not rerun
        /// Initialize, so TrackToken and the feedback flags are not re-derived from the new value.
        /// </summary>
        public string Tag
        {
            get { return this.TrackModel != null ? this.TrackModel.Tag : null; }
            set
            {
                // With no track model a write is dropped silently.
                if (this.TrackModel != null)
                {
                    this.TrackModel.BeginEdit();
                    this.TrackModel.Tag = value;
                    this.TrackModel.EndEdit();
                }
            }
        }

        #endregion Track Model Properties

        public bool? IsFeedbackPositive
        {
            get { return this.isFeedbackPositiveField; }
            set { this.isFeedbackPositiveField = value; this.OnPropertyChanged("IsFeedbackPositive"); }
        }

        public bool AllowFeedback
        {
            get { return this.allowFeedbackField; }
            set { this.allowFeedbackField = value; this.OnPropertyChanged("AllowFeedback"); }
        }

        public bool IsRating
        {
            get { return this.isRating; }
            private set { this.isRating = value; this.OnPropertyChanged("IsRating"); }
        }

        public bool? IsFeedbackNegative
        {
            get { return this.isFeedbackNegativeField; }
            set { this.isFeedbackNegativeField = value; this.OnPropertyChanged("IsFeedbackNegative"); }
        }

        /// <summary>
        /// Delegates to the IsAd helper on the track model and reads TrackModel without a null
        /// check.
        /// </summary>
        public bool IsAd
        {
            get { return this.TrackModel.IsAd(); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the view the track information command. When activated, the user is navigate to the track information page.
        /// </summary>
        public ICommand ViewTrackInformationCommand
        {
            get
            {
                // The command is built on first access and cached in the field, so every binding
                // shares one instance.
                return this.viewTrackInformationCommandField ?? (this.viewTrackInformationCommandField = new DelegateCommand(param =>
                {
                    // With an empty tag the command does nothing, for ads and tracks alike.
                    if (!string.IsNullOrEmpty(this.Tag))
                    {
                        if (this.IsAd)
                        {
                            // For ads the tag fields differ: field 3 is the click-through address,
                            // and field 7, when the tag has it, is compared against a warning marker.
                            var adParams = (this.Tag).Split("|".ToCharArray());
                            // The click-through address is field 3, so at least four fields are
                            // needed. A parsed URI must be absolute or no browser opens.
                            if (adParams.Length > 3)
                            {
                                var url = adParams[3];
                                Uri clickThrough = null;
                                if (Uri.TryCreate(url, UriKind.Absolute, out clickThrough))
                                {
                                    try
                                    {
                                        // The browser opens when the tag has fewer than eight
                                        // fields or field 7 differs from the marker. For example,
                                        // a nine-field tag whose field 7 equals the marker opens
                                        // nothing.
                                        if (adParams.Length < 8 || adParams[7] != "Explicit Warning")
                                        {
                                            var browser = new WebBrowserTask() { Uri = clickThrough };
                                            browser.Show();
                                        }
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        return; //App crashes if a request is made while another request is in progress. Drop request instead.
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The first tag field is the track token. Path URL-encodes the other
                            // values for the navigation query string.
                            this.NowNavigateTo(TrackInformation.Path(this.Tag.Split("|".ToCharArray()).FirstOrDefault(),
                                                                     this.Title,
                                                                     this.Artist,
                                                                     this.Album,
                                                                     this.AlbumArt != null ? this.AlbumArt.ToString() : null,
                                                                     this.StationName,
                                                                     this.BackgroundArtwork));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the thumbs down command. When activated, thumbs down feedback is given to the station.
        /// </summary>
        public ICommand ThumbsDownCommand
        {
            get
            {
                // Cached like the other commands. The IsRating check turns a second tap into a
                // no-op while a rating request is pending.
                return this.thumbsDownCommandField ?? (this.thumbsDownCommandField = new DelegateCommand(param =>
                {
                    if(this.IsRating)
                    {
                        return;
                    }

                    // IsRating is set before OperationStarted fires, so handlers of that event
                    // already see the busy state.
                    this.IsRating = true;
                    if (this.OperationStarted != null)
                    {
                        this.OperationStarted(this, null);
                    }

                    // AddFeedback clears IsRating in every path, either at once when there is no
                    // token or from its dispatcher callback.
                    this.AddFeedback(false);
                }));
            }
        }

        /// <summary>
        /// Gets the thumbs up command. When activated, thumbs up feedback is given to the station.
        /// </summary>
        public ICommand ThumbsUpCommand
        {
            get
            {
                // Same flow as the thumbs-down command, but sends positive feedback.
                return this.thumbsUpCommandField ?? (this.thumbsUpCommandField = new DelegateCommand(param =>
                {
                    if(this.IsRating)
                    {
                        return;
                    }

                    this.IsRating = true;
                    if (this.OperationStarted != null)
                    {
                        this.OperationStarted(this, null);
                    }

                    this.AddFeedback(true);
                }));
            }
        }

        /// <summary>
        /// Gets the pin station command.
        /// </summary>
        public ICommand PinStationCommand
        {
            get
            {
                var parentNowPlaying = this.parent as NowPlayingViewModel;
                // Not cached: it resolves the displayed station's command on each read. It returns
                // null when the parent is not a NowPlayingViewModel or has no displayed station.
                return parentNowPlaying != null && parentNowPlaying.DisplayedStation != null ? parentNowPlaying.DisplayedStation.PinStationCommand : null;
            }
        }

        #endregion Commands

        #region "public functions" - (functions that are accessible outside of this class)


        /// <summary>
        /// View track action. Adds feedback to the station.
        /// </summary>
        /// <param name="isPositive">
        /// The is positive.
        /// </param>
        internal void AddFeedback(bool isPositive)
        {
            // With no track token nothing is sent, and IsRating set by the calling command is
            // cleared at once.
            if (!string.IsNullOrEmpty(this.TrackToken))
            {
                // The callback runs off the UI thread, so everything it does is posted to the
                // dispatcher.
                this.Model.StationAddFeedback(
                    this.TrackToken,
                    isPositive,
                
                    ex =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // The guard is cleared first, before the outcome is known, so a later
                            // tap can send again.
                            this.IsRating = false;
                            if (ex == null)
                            {
                                // Only tags with more than ten fields are rewritten. Field 2 is
                                // replaced with 1 or -1 and fields 0 to 10 are kept. For example,
                                // with isPositive false, "t|True|0|u|...|f10" becomes
                                // "t|True|-1|u|...|f10", and any fields after index 10 are
                                // dropped.
                                string[] tags = this.Tag.Split("|".ToCharArray());
                                if (tags.Length > 10)
                                {
                                    this.Tag = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}", tags[0], tags[1], isPositive ? 1 : -1, tags[3], tags[4], tags[5], tags[6], tags[7], tags[8], tags[9], tags[10]);
                                    var nowPlayingParent = this.parent as NowPlayingViewModel;

                                    // The new tag is pushed to the background player only when its
                                    // current track matches this one, so a rating given to a track
                                    // that is no longer playing leaves the player's track alone.
                                    if (nowPlayingParent != null && nowPlayingParent.BackgroundAudioPlayer.Track.IsTrackMatch(this.TrackModel))
                                    {
                                        nowPlayingParent.BackgroundAudioPlayer.UpdateTrackTag(this.Tag);
                                    }

                                    // The edited track is also saved for this station, using the
                                    // tag already rewritten above.
                                    SessionHelper.UpdatePreviousTrackInIsolatedStorage(this.StationId, this.TrackModel);
                                }

                                // The bound flags are set here rather than through Initialize,
                                // which the Tag setter does not call.
                                if (isPositive)
                                {
                                    this.IsFeedbackPositive = true;
                                    this.IsFeedbackNegative = false;
                                }
                                else
                                {
                                    this.IsFeedbackNegative = true;
                                    this.IsFeedbackPositive = false;
                                }

                                if (this.OperationCompleted != null)
                                {
                                    this.OperationCompleted(this, new bool[] { !isPositive, !isPositive });
                                }
                            }
                            else
                            {
                                // On the two sign-in related codes the parent is marked busy while
                                // the user signs in. AddFeedback then runs again whatever the
                                // sign-in result.
                                if (ex is ServerResponseException && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    this.parent.RunningOperationCount++;
                                    this.SignInUser(success =>
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                this.parent.RunningOperationCount--;
                                                this.AddFeedback(isPositive);
                                            });
                                        },
                                        null);
                                }
                                else
                                {
                                    // Any other failure goes to the parent's shared handling, and
                                    // the completion event reports false twice.
                                    this.parent.PerformCommonErrorHandling(ex);
                                    if (this.OperationCompleted != null)
                                    {
                                        this.OperationCompleted(this, new bool[] { false, false });
                                    }
                                }
                            }
                        });
                    });
            }
            else
            {
                // No token, so nothing is sent. The guard set by the calling command must still be
                // cleared here, or both thumb commands would stay blocked.
                this.IsRating = false;
            }
        }

        /// <summary>
        /// Opens the track in XBOX Music.
        /// </summary>
        internal void OpenInXboxMusic()
        {
            try
            {
                // Skipped when there is no track or when IsNotRunningInKidsCorner returns false.
                // The search terms are the artist and title joined by a space.
                if (this.TrackModel != null && this.IsNotRunningInKidsCorner())
                {
                    try
                    {
                        var marketPlaceSearchTask = new MarketplaceSearchTask
                        {
                            ContentType = MarketplaceContentType.Music,
                            SearchTerms = string.Format("{0} {1}", this.Artist, this.Title)
                        };
                        marketPlaceSearchTask.Show();
                    }
                    catch (InvalidOperationException)
                    {
                        return; //App crashes if a request is made while another request is in progress. Drop request instead.
                    }
                }
            }
            catch
            {
                // Task could already be running, so just fail silently
            }
        }

        /// <summary>
        /// Sleeps for this song.
        /// </summary>
        internal void SleepSong()
        {
            // With no token the method does nothing and leaves the parent's busy count and message
            // unchanged.
            if (!string.IsNullOrEmpty(this.TrackToken))
            {
                // Busy count and progress text are set before the request. The timer tick and the
                // non-sign-in error branch each decrement the count.
                this.parent.RunningOperationCount++;
                this.parent.ProgressMessage = AppResources.NowPlaying_SleepMessage;
                this.Model.UserSleepSong(
                        this.TrackToken,
                        ex =>
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                if (ex == null)
                                {
                                    // On success the progress message stays up for three seconds.
                                    // The timer then stops itself, clears the message, drops the
                                    // busy count and reports completion.
                                    var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                                    timer.Tick += (sender, args) =>
                                    {
                                        timer.Stop();
                                        this.parent.ProgressMessage = string.Empty;
                                        this.parent.RunningOperationCount--;
                                        if (this.OperationCompleted != null)
                                        {
                                            this.OperationCompleted(this, new bool[] { true, false });
                                        }
                                    };
                                    timer.Start();
                                }
                                else
                                {
                                    // Same sign-in retry as feedback: the whole SleepSong call
                                    // repeats after sign-in, setting the progress message and
                                    // raising the busy count again.
                                    if (ex is ServerResponseException && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                    {
                                        this.parent.RunningOperationCount++;
                                        this.SignInUser(success =>
                                            {
                                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                {
                                                    this.parent.RunningOperationCount--;
                                                    this.SleepSong();
                                                });
                                            },
                                            null);
                                    }
                                    else
                                    {
                                        // Error handling runs before the count is dropped and
                                        // before completion is reported with false twice.
                                        this.parent.PerformCommonErrorHandling(ex);
                                        this.parent.RunningOperationCount--;
                                        if (this.OperationCompleted != null)
                                        {
                                            this.OperationCompleted(this, new bool[] { false, false });
                                        }
                                    }
                                }
                            });
                        });
            }
        }


        /// <summary>
        /// Creates a song bookmark.
        /// </summary>
        internal void Bookmark()
        {
            // Same structure as SleepSong, using the bookmark request and its own progress
            // message.
            if (!string.IsNullOrEmpty(this.TrackToken))
            {
                this.parent.RunningOperationCount++;
                this.parent.ProgressMessage = AppResources.NowPlaying_AddingBookmarkMessage;
                this.Model.BookmarkAddSongBookmark(
                        this.TrackToken,
                        ex =>
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    if (ex == null)
                                    {
                                        // The success delay matches SleepSong, but the completion
                                        // event here carries false twice instead of true then
                                        // false.
                                        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                                        timer.Tick += (sender, args) =>
                                        {
                                            timer.Stop();
                                            this.parent.ProgressMessage = string.Empty;
                                            this.parent.RunningOperationCount--;
                                            if (this.OperationCompleted != null)
                                            {
                                                this.OperationCompleted(this, new bool[] { false, false });
                                            }
                                        };
                                        timer.Start();
                                    }
                                    else
                                    {
                                        // After sign-in the Bookmark call repeats in full.
                                        if (ex is ServerResponseException && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                        {
                                            this.parent.RunningOperationCount++;
                                            this.SignInUser(success =>
                                                {
                                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                    {
                                                        this.parent.RunningOperationCount--;
                                                        this.Bookmark();
                                                    });
                                                },
                                                null);
                                        }
                                        else
                                        {
                                            this.parent.PerformCommonErrorHandling(ex);
                                            this.parent.RunningOperationCount--;
                                            if (this.OperationCompleted != null)
                                            {
                                                this.OperationCompleted(this, new bool[] { false, false });
                                            }
                                        }
                                    }
                                });
                        });
            }
        }

        /// <summary>
        /// Handles when the user selects SMS from the share track/station action sheet.
        /// </summary>
        /// <param name="isSharingStation">
        /// The is sharing station.
        /// </param>
        internal void ShareSMSAction(bool isSharingStation)
        {
            // The popup is hidden before the SMS composer opens.
            this.UiOperations.HidePopup();
            var smsTask = new SmsComposeTask();
            if (isSharingStation)
            {
                // Station links are built by formatting ShareTrackUrl with the station id and the
                // value true.
                var link = string.Format(SwitchingConfig.ShareTrackUrl, this.StationId, true);
                smsTask.Body = string.Format(AppResources.NowPlaying_ShareStationMessage, this.StationName, link);
            }
            else
            {
                // Track links append the URL-encoded artist, album and title to GenericUrl,
                // separated by "/". The encoding keeps a "/" inside a name from adding a path
                // segment.
                var link = string.Format(SwitchingConfig.GenericUrl + HttpUtility.UrlEncode(this.Artist) + "/" + HttpUtility.UrlEncode(this.Album) + "/" + HttpUtility.UrlEncode(this.Title));
                smsTask.Body = string.Format(AppResources.NowPlaying_ShareTrackMessage, this.Title, this.StationName, link);
            }

            smsTask.Show();
        }

        /// <summary>
        /// Handles when the user selects email from the share track/station action sheet.
        /// </summary>
        /// <param name="isSharingStation">
        /// The is sharing station.
        /// </param>
        internal void ShareEmail(bool isSharingStation)
        {
            // The outer catch covers the chooser failing to launch. The inner catch covers
            // failures after an address is picked.
            try
            {
                this.UiOperations.HidePopup();
                var emailTask = new EmailAddressChooserTask();
                emailTask.Completed += (sender, args) =>
                {
                    // Runs when the chooser closes. A cancelled or failed pick, with an error or
                    // an empty address, does nothing.
                    if (args.Error == null && !string.IsNullOrEmpty(args.Email))
                    {
                        // The confirmation box and the share request run on the UI thread.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                string message = string.Empty;
                                if (isSharingStation)
                                {
                                    message = AppResources.NowPlaying_ShareStationConfirmation;
                                }
                                else
                                {
                                    message = AppResources.NowPlaying_ShareTrackConfirmation;
                                }

                                // If user presses Cancel, take no action.
                                if (this.UiOperations.ShowMessage(string.Format(message, args.Email), string.Empty, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                                {
                                    // A single chosen address is sent as a one-element array.
                                    this.ShareEmailAction(new[] { args.Email }, isSharingStation);
                                }
                            }
                            catch
                            {
                            }
                        });
                    }
                };
                emailTask.Show();
            }
            catch
            {
                // Ignore errors due to GetDefaultEmail task already launched
            }
        }

        /// <summary>
        /// Handles when the user selects otoher from the share track/station action sheet.
        /// </summary>
        /// <param name="isSharingStation">
        /// The is sharing station.
        /// </param>
        internal void ShareOtherAction(bool isSharingStation)
        {
            this.UiOperations.HidePopup();
            var linkShareTask = new ShareLinkTask();
            if (isSharingStation)
            {
                // The same link goes into the message and into LinkUri. LinkUri is built as an
                // absolute Uri, so the link must be absolute.
                var link = string.Format(SwitchingConfig.ShareTrackUrl, this.StationId, true);
                linkShareTask.Message = string.Format(AppResources.NowPlaying_ShareStationTwitterMessage, this.StationName, link);
                linkShareTask.LinkUri = new Uri(link, UriKind.Absolute);
                linkShareTask.Title = "Share Station";
                linkShareTask.Show();
            }
            else
            {
                // Track sharing uses the same encoded artist/album/title link as the SMS path.
                var url = string.Format(SwitchingConfig.GenericUrl + HttpUtility.UrlEncode(this.Artist) + "/" + HttpUtility.UrlEncode(this.Album) + "/" + HttpUtility.UrlEncode(this.Title));
                linkShareTask.Message = string.Format(AppResources.NowPlaying_ShareTrackTwitterMessage, this.Title, this.StationName, url);
                linkShareTask.LinkUri = new Uri(url, UriKind.Absolute);
                linkShareTask.Title = "Share Track";
                linkShareTask.Show();
            }
        }


        /// <summary>
        /// Performs the email share action.
        /// </summary>
        /// <param name="emails">
        /// The emails.
        /// </param>
        /// <param name="isSharingStation">
        /// The is sharing station.
        /// </param>
        internal void ShareEmailAction(string[] emails, bool isSharingStation)
        {
            string message;
            // A null or empty address list sends nothing and leaves the busy state untouched.
            if (emails != null && emails.Length > 0)
            {
                if (isSharingStation)
                {
                    message = string.Format(AppResources.NowPlaying_ShareStationEmailMessage, this.StationName);
                }
                else
                {
                    message = string.Format(AppResources.NowPlaying_ShareTrackEmailMessage, this.Title, this.StationName);
                }

                // The share request is keyed by StationId even when a track is shared. Only the
                // message text differs.
                this.parent.RunningOperationCount++;
                this.parent.ProgressMessage = AppResources.NowPlaying_ShareProgressMessage;

                this.Model.StationShareStation(
                     this.StationId,
                     emails,
                     message,
                    (exc, resp) =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Success is judged by a non-null response rather than by a null
                            // exception. The progress text then stays for three seconds, and no
                            // completion event is raised on this path.
                            if (resp != null)
                            {
                                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                                timer.Tick += (sender, args) =>
                                {
                                    timer.Stop();
                                    this.parent.ProgressMessage = string.Empty;
                                    this.parent.RunningOperationCount--;
                                };
                                timer.Start();
                            }
                            else if (exc != null)
                            {
                                // The busy state is cleared before the error is examined, so the
                                // sign-in branch raises the count again for its own duration only.
                                this.parent.ProgressMessage = string.Empty;
                                this.parent.RunningOperationCount--;
                                if (exc is ServerResponseException && (((ServerResponseException)exc).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)exc).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    this.parent.RunningOperationCount++;
                                    this.SignInUser(success =>
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                this.parent.RunningOperationCount--;
                                                // The retry reuses the same address list and sharing
                                                // mode.
                                                this.ShareEmailAction(emails, isSharingStation);
                                            });
                                        },
                                        null);
                                }
                                else
                                {
                                    // This path calls this item's own error handler, while the
                                    // other actions call the parent's.
                                    this.PerformCommonErrorHandling(exc);
                                }
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Creates a new station.
        /// </summary>
        internal void CreateNewStation()
        {
            // Creates the station with the fixed music type "artist"; otherwise it matches the
            // overload that takes a music type. No busy count or progress text is set for the
            // request itself.
            if (!string.IsNullOrEmpty(this.TrackToken))
            {
                this.Model.StationCreateStationUsingTrackToken(
                    this.TrackToken,
                        "artist",
                    (ex, station) =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Both a null exception and a returned station are needed. Any other
                            // result, including no error with no station, goes to the error
                            // branch.
                            if (ex == null && station != null)
                            {
                                // The all-stations list reloads using the new station's token, but
                                // only when that shared view model exists.
                                if (App.AllStationsVm != null)
                                {
                                    App.AllStationsVm.Load(station.StationToken);
                                }

                                if (this.NewStationCreated != null)
                                {
                                    this.NewStationCreated(this, new[] { station.StationToken, station.Name, station.ArtUrl });
                                }
                            }
                            else
                            {
                                if (ex is ServerResponseException && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    this.parent.RunningOperationCount++;
                                    // Sign-in goes through the parent here, and the retry calls
                                    // this no-argument overload again.
                                    this.parent.SignInUser(success =>
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                this.parent.RunningOperationCount--;
                                                this.CreateNewStation();
                                            });
                                        },
                                        null);
                                }
                                else
                                {
                                    this.parent.PerformCommonErrorHandling(ex);
                                    if (this.OperationCompleted != null)
                                    {
                                        this.OperationCompleted(this, new[] { false, false });
                                    }
                                }
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Creates a station from the current track with the given music type. Success, sign-in
        /// retry and error handling match the overload that uses "artist".
        /// </summary>
        internal void CreateNewStation(string musicType)
        {
            if (!string.IsNullOrEmpty(this.TrackToken))
            {
                this.Model.StationCreateStationUsingTrackToken(
                    this.TrackToken,
                        musicType,
                    (ex, station) =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            if (ex == null && station != null)
                            {
                                if (App.AllStationsVm != null)
                                {
                                    App.AllStationsVm.Load(station.StationToken);
                                }

                                if (this.NewStationCreated != null)
                                {
                                    this.NewStationCreated(this, new[] { station.StationToken, station.Name, station.ArtUrl });
                                }
                            }
                            else
                            {
                                if (ex is ServerResponseException && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    this.parent.RunningOperationCount++;
                                    this.parent.SignInUser(success =>
                                    {
                                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                                        {
                                            this.parent.RunningOperationCount--;
                                            // The retry keeps the caller's music type.
                                            this.CreateNewStation(musicType);
                                        });
                                    },
                                    null);
                                }
                                else
                                {
                                    this.parent.PerformCommonErrorHandling(ex);
                                    if (this.OperationCompleted != null)
                                    {
                                        this.OperationCompleted(this, new[] { false, false });
                                    }
                                }
                            }
                        });
                    });
            }
        }

        #endregion "public functions" - (functions that are accessible outside of this class)

        #region helper functions - (functions that support the "public functions" in this class)

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Parses the tag by position: field 0 is the token, field 1 a boolean for
            // AllowFeedback, field 2 a rating of -1, 1 or anything else, and field 3 a share link.
            if (!string.IsNullOrEmpty(this.Tag))
            {
                var tags = this.Tag.Split("|".ToCharArray());
                // Split never returns an empty array, so on a non-empty tag this always sets the
                // token.
                if (tags.Length > 0)
                {
                    this.TrackToken = tags[0];
                }

                // Fields 1 and 2 are read only when the tag has at least three fields. A two-field
                // tag leaves AllowFeedback and both flags unchanged.
                if (tags.Length > 2)
                {
                    bool allowFeedback;
                    // An unparseable field 1 leaves AllowFeedback at its previous value rather
                    // than resetting it.
                    if (Boolean.TryParse(tags[1], out allowFeedback))
                    {
                        this.AllowFeedback = allowFeedback;
                    }

                    // Both flags reset to null first, so a rating of 0, another number or
                    // non-numeric text leaves the rating unknown. For example, "t|True|1" gives
                    // positive true and negative null.
                    this.IsFeedbackPositive = null;
                    this.IsFeedbackNegative = null;
                    int feedback;
                    if (Int32.TryParse(tags[2], out feedback))
                    {
                        if (feedback == -1)
                        {
                            this.IsFeedbackNegative = true;
                        }
                        else if (feedback == 1)
                        {
                            this.IsFeedbackPositive = true;
                        }
                    }
                }

                if (tags.Length > 3)
                {
                    Uri shareLink;
                    // A relative or malformed field 3 is ignored, and ShareLink keeps any earlier
                    // value.
                    if (Uri.TryCreate(tags[3], UriKind.Absolute, out shareLink))
                    {
                        this.ShareLink = shareLink;
                    }
                }
            }
        }

        #endregion helper functions
    }
}
