/*
 * Wraps one Station model for display and tracks whether it is the station now playing in the
 * background audio player. It also exposes commands to play the station, pin it to Start, delete
 * it and open its settings. Load and RefreshTile compare the station's token with the playing
 * token, subscribe to the player's PlayStateChanged and run a one-second DispatcherTimer whose
 * ticks re-raise the track properties; Unload detaches the handler. The track getters read the
 * player live and fall back to cached fields when a read fails. Pinning builds FlipTileData from
 * cached art, and deletion goes through the parent's model with a sign-in retry on token errors.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using RalroZa.Extensions;
using RalroZa.Exceptions;
using RalroZa.Models;
using Ixmezo.CommandBinding;
using Ixmezo.Resources;
using Ixmezo.Views;
using Ixmezo.ImageCaching;
using Ixmezo.Tiles;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixmezo.ViewModels
{
    public class DisplayedStation : ViewModelBase
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when no one
        /// has subscribed.
        /// </summary>
        public static event Action<DisplayedStation> StationDeleted = s => { };

        /// <summary>
        /// Supplies navigation, message boxes, the session, the data model, sign-in and the
        /// running-operation counter used by the commands.
        /// </summary>
        private readonly ModelWhichHostsDisplayedStations parent;

        private ICommand playStationField;
        /// <summary>
        /// Created by Load or RefreshTile only while this entry is now playing; each tick re-raises
        /// the track properties so bindings pick up position and metadata.
        /// </summary>
        private DispatcherTimer timer;

        private bool isNowPlaying;
       
        private ICommand pinStationField;
        private ICommand deleteStationField;

        private ICommand nowPlayingSettingsCommandField;

        /// <summary>
        /// Last value seen for each track property, returned when the player has no fresh value or
        /// a read throws.
        /// </summary>
        private string artUrl;
        private string currentTrackName;
        private string currentArtist;
        private string currentAlbumName;
        private string currentTrackPosition;
        /// <summary>
        /// Set once the player is seen Playing, Paused or BufferingStarted; with isNowPlaying it
        /// drives IsNowPlayingTile, and while false Load re-attaches the PlayStateChanged handler.
        /// </summary>
        private bool trackStarted = false;

        private bool isSharedStation;

        private IBackgroundAudioPlayer backgroundAudioPlayer;

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="parent">The parent model of this object</param>
        public DisplayedStation(ModelWhichHostsDisplayedStations parent)
            : base(null, null, null)
        {
            this.parent = parent;
        }

        public DisplayedStation(ModelWhichHostsDisplayedStations parent, Station station, IBackgroundAudioPlayer backgroundAudioPlayer, bool isNowPlaying)
            : this(parent)
        {
            // StationModel must be set before caching starts, because StationArtUrl and the pin
            // command's CanPin read it.
            StationModel = station;
            this.backgroundAudioPlayer = backgroundAudioPlayer;
            this.isNowPlaying = isNowPlaying;
            // A null station leaves IsSharedStation at its default false.
            if (station != null)
                IsSharedStation = station.IsShared;
            // The station's art is cached for its tile; the pin command is asked again once it is.
            RalroZa.Helpers.CachedImageHelper.CacheImage(StationArtUrl, uri => ((DelegateCommand)PinStationCommand).RaiseCanExecuteChanged());
        }

        public bool IsSharedStation
        {
            get { return isSharedStation; }
            set { SetProperty(ref isSharedStation, value); }
        }

        public IBackgroundAudioPlayer BackgroundAudioPlayer
        {
            get { return backgroundAudioPlayer; }
        }

        public bool IsNowPlayingTile
        {
            get
            {
                // Both flags must hold: a station whose token matches the playing one but whose
                // player has not yet reported Playing, Paused or BufferingStarted is not yet
                // treated as the now-playing tile, so ArtUrl shows station art.
                return trackStarted && isNowPlaying;
            }
        }

        public ICommand NowPlayingSettingsCommand
        {
            get
            {
                // Built once and reused; enabled only for the shuffle station or stations that
                // allow adding music, and it opens shuffle settings or the add-variety page with
                // this station's token and name.
                return nowPlayingSettingsCommandField ?? (nowPlayingSettingsCommandField = new DelegateCommand(param =>
                {
                    if (IsQuickMix)
                        parent.NowNavigateTo(SettingsShuffle.Path);
                    else
                        parent.NowNavigateTo(AddVariety.Path(StationToken, Name));
                }, param => StationModel != null && (StationModel.IsQuickMix || StationModel.AllowAddMusic)));
            }
        }

        public bool IsNowPlaying
        {
            get { return isNowPlaying; }
            set 
            { 
                // Raises change notifications on every set, even if the value is unchanged, and
                // also for IsNowPlayingTile, which depends on this flag.
                isNowPlaying = value; 
                OnPropertyChanged("IsNowPlaying");
                NotifyPropertyChanged(() => IsNowPlayingTile);
            }
        }

        public string StationSettingsText
        {
            get
            {
                if (IsQuickMix)
                    return AppResources.Station_ContextMenu_ShuffleSettings;
                else
                    return AppResources.Station_ContextMenu_AddVariety;
            }
        }
        public string CurrentTrackPosition
        {
            get
            {
                try
                {
                    // Formats as mm:ss from the TimeSpan components, for example 3 min 7 s gives
                    // "03:07"; hours are not shown. When not now playing, the previous formatted
                    // value is returned unchanged.
                    if (BackgroundAudioPlayer.Track != null && IsNowPlaying)
                        currentTrackPosition = string.Format("{0}:{1}", BackgroundAudioPlayer.Position.Minutes.ToString("00"), BackgroundAudioPlayer.Position.Seconds.ToString("00"));
                    return currentTrackPosition;
                }
                catch (InvalidOperationException)
                {
                    // A player read that throws InvalidOperationException stops the polling timer
                    // so ticks stop retrying; the getter then returns null instead of the cached
                    // position.
                    if (timer != null && timer.IsEnabled)
                        timer.Stop();
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        public string CurrentTrackName
        {
            get
            {
                AudioTrack track = null;
                string name = null;
                try
                {
                    track = BackgroundAudioPlayer.Track;
                    if (track != null)
                        name = track.Title;
                }
                catch (InvalidOperationException)
                {
                    if (timer != null && timer.IsEnabled)
                        timer.Stop();

                    // The cached art field is also reset to station art here, so ArtUrl falls back
                    // while the player cannot be read.
                    artUrl = StationArtUrl;
                }
                catch
                {

                }

                // A null or empty title keeps the previous name, so the last known track name
                // stays shown between tracks.
                if (!String.IsNullOrEmpty(name))
                    currentTrackName = name;

                return currentTrackName;
            }
        }

        public string CurrentAlbumName
        {
            get
            {
                AudioTrack track = null;
                string albumName = null;
                try
                {
                    track = BackgroundAudioPlayer.Track;
                    if (track != null)
                        albumName = track.Album;
                }
                catch { }

                if (!String.IsNullOrEmpty(albumName))
                    currentAlbumName = albumName;

                return currentAlbumName;
            }
        }

        public string CurrentArtist
        {
            get
            {
                AudioTrack track = null;
                string artist = null;
                try
                {
                    track = BackgroundAudioPlayer.Track;
                    if (track != null)
                        artist = track.Artist;
                }
                catch (InvalidOperationException)
                {
                    if (timer != null && timer.IsEnabled)
                        timer.Stop();

                }
                catch
                {

                }

                // Unlike the name and album getters, the artist is overwritten even with null, so
                // it clears when there is no track or the read fails.
                currentArtist = artist;
                return currentArtist;
            }
        }

        /// <summary>
        /// Determines whether the station is the shuffle station
        /// </summary>
        public bool IsQuickMix
        {
            get
            {
                return (StationModel != null && StationModel.IsQuickMix);
            }
        }

        /// <summary>
        /// Name of the station
        /// </summary>
        public string Name
        {
            get
            {
                if (StationModel != null)
                {
                    // The shuffle station shows the localized shuffle name instead of the model's
                    // own name.
                    if (StationModel.IsQuickMix)
                        return AppResources.Shuffle_StationName;
                    else
                        return StationModel.Name;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the station token.
        /// returns null if the StationModel is null
        /// </summary>
        public string StationToken
        {
            get
            {
                if (StationModel != null)
                    return StationModel.StationToken;

                return null;
            }
        }


        /// <summary>
        /// Gets the current album cover artwork.
        /// If the StationModel is declared and the station is playing then it returns the album art of the currently playing song.
        /// Otherwise the value of ArtUrl is returned.
        /// </summary>
        public string CurrentAlbumArt
        {
            get
            {
                // Uses IsNowPlaying, not IsNowPlayingTile, so album art is tried even before the
                // track has started; if there is no track art or the read fails, it falls back to
                // ArtUrl.
                if (StationModel != null && IsNowPlaying)
                {
                    try
                    {
                        if (BackgroundAudioPlayer.Track != null && BackgroundAudioPlayer.Track.AlbumArt != null)
                            return BackgroundAudioPlayer.Track.AlbumArt.AbsoluteUri;
                    }
                    catch (InvalidOperationException)
                    {
                        if (timer != null && timer.IsEnabled)
                            timer.Stop();
                    }
                    catch (Exception)
                    {
                    }
                }
                return ArtUrl;
            }
        }

        /// <summary>
        /// Gets the art URL for the tile.
        /// If this is the now playing tile then it returns the artURL of the currently playing song,
        /// otherwise the station art url is returned.
        /// </summary>
        public string ArtUrl
        {
            get
            {
                if (StationModel != null)
                {
                    // For the now-playing tile, a track without album art yields null rather than
                    // station art; a failed read falls back to station art. With no StationModel
                    // the last cached value is returned.
                    if (IsNowPlayingTile)
                    {
                        try
                        {
                            if (BackgroundAudioPlayer.Track != null && BackgroundAudioPlayer.Track.AlbumArt != null)
                                artUrl = BackgroundAudioPlayer.Track.AlbumArt.AbsoluteUri;
                            else
                                artUrl = null;
                        }
                        catch (InvalidOperationException)
                        {
                            if (timer != null && timer.IsEnabled)
                                timer.Stop();

                            artUrl = StationArtUrl;
                        }
                        catch (Exception)
                        {
                            artUrl = StationArtUrl;
                        }
                    }
                    else
                        artUrl = StationArtUrl;
                }

                return artUrl;
            }
        }

        /// <summary>
        /// Gets a standard artwork url from the station model.
        /// Returns null if no StationModel is declared
        /// </summary>
        public string StationArtUrl
        {
            get
            {
                if (StationModel != null)
                    return StationModel.ArtUrl;

                return null;
            }
        }

        /// <summary>
        /// Gets the play station command associated with this object
        /// </summary>
        public ICommand PlayStationCommand
        {
            get
            {
                // Built once; only an execute delegate is passed, and Play navigates only when a
                // StationModel is set.
                return playStationField ?? (playStationField = new DelegateCommand(param =>
                {
                    Play(); 
                }));
            }
        }

        /// <summary>
        /// Gets the pin command associated with this object
        /// </summary>
        public ICommand PinStationCommand
        {
            get
            {
                // CanPin is checked again at execute time because pin state and art caching can
                // change after CanExecute was last evaluated.
                return pinStationField ?? (pinStationField = new DelegateCommand(param =>
                {
                    if (CanPin())
                        PinStation();
                }, param => CanPin()));
            }
        }

        /// <summary>
        /// Gets the delete station command associated with this object
        /// </summary>
        public ICommand DeleteStationCommand
        {
            get
            {
                return deleteStationField ?? (deleteStationField = new DelegateCommand(param =>
                {
                    // Deletion needs a model and is blocked while Kids Corner is active; the same
                    // conditions plus AllowDelete form CanExecute.
                    if (StationModel != null && IsNotRunningInKidsCorner())
                    {

                        string msg = String.Format(AppResources.Station_DeletePromptBody, StationModel.Name);
                        // The confirmation box is shown through the dispatcher so it runs on the
                        // UI thread; only OK continues.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            if (parent.UiOperations.ShowMessage(msg, AppResources.Station_DeletePromptTitle,
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                // DeleteStationAction only starts the server call, so
                                // StationDeleted is raised before the deletion has completed or
                                // failed.
                                DeleteStationAction();
                                StationDeleted(this);
                            }
                        });
                    }
                }, param => StationModel != null && StationModel.AllowDelete && IsNotRunningInKidsCorner()));
            }
        }

        /// <summary>
        /// The model of this view model
        /// </summary>
        public Station StationModel { get; set; }

        /// <summary>
        /// Gets the type of station
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Plays the station
        /// </summary>
        public void Play()
        {
            // The final false is the flag that CreateTile sets to true for a tile's deep link.
            if (StationModel != null)
                parent.UiOperations.NavigateTo(NowPlaying.Path(StationModel.StationToken, Name, StationArtUrl, false));
        }

        public void Load(string playingStationToken, bool isKidsCornerChanged = false)
        {

            // The state changes only on a transition. For example, token "A" against playing "A"
            // while not playing sets it playing unless Kids Corner changed; token "A" against "B"
            // clears it if it was playing or Kids Corner changed; a match with a Kids Corner
            // change leaves it as it was.
            if ((StationToken == playingStationToken) && (IsNowPlaying == false) && isKidsCornerChanged == false)
                IsNowPlaying = true;
            else if (StationToken != playingStationToken)
            {
                if (IsNowPlaying || isKidsCornerChanged)
                    IsNowPlaying = false;
            }

            if (IsNowPlaying)
            {

                // The timer is created once and reused; trackStarted is reset only when a new
                // timer is made.
                if (timer == null)
                {
                    trackStarted = false;

                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += Timer_Tick;

                }

                if (trackStarted == false)
                {
                    // Removed first, so a repeated Load attaches it only once.
                    BackgroundAudioPlayer.PlayStateChanged -= Instance_PlayStateChanged;
                    BackgroundAudioPlayer.PlayStateChanged += Instance_PlayStateChanged;
                }
                try
                {
                    // Paused and buffering states mark the track as started, but only Playing
                    // starts the timer; the immediate tick refreshes the UI without waiting one
                    // second. Errors reading the player are ignored.
                    if (BackgroundAudioPlayer.PlayerState == PlayState.Playing ||
                    BackgroundAudioPlayer.PlayerState == PlayState.Paused ||
                    BackgroundAudioPlayer.PlayerState == PlayState.BufferingStarted)
                    {
                        trackStarted = true;
                        if (BackgroundAudioPlayer.PlayerState == PlayState.Playing)
                        {
                            timer.Start();
                            Timer_Tick(null, null);
                        }
                    }
                }
                catch
                {
                }
            }

        
            // Notifications are posted to the UI thread on every Load, whether or not the state
            // changed.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    NotifyPropertyChanged(() => IsNowPlayingTile);
                    NotifyPropertyChanged(() => CurrentTrackPosition);
                    NotifyPropertyChanged(() => CurrentTrackName);
                    NotifyPropertyChanged(() => CurrentArtist);
                    NotifyPropertyChanged(() => ArtUrl);
                });
        }

        public void Unload()
        {
            // The timer is stopped and dropped only when it is running; a stopped timer is kept
            // with its Tick handler and reused by the next Load.
            BackgroundAudioPlayer.PlayStateChanged -= Instance_PlayStateChanged;
            if (timer != null && timer.IsEnabled)
            {
                timer.Tick -= Timer_Tick;
                timer.Stop();
                timer = null;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // Equality is by station token, so separately built instances for one station compare
            // equal; other objects fall back to reference equality.
            if (obj is DisplayedStation)
                return StationToken == (obj as DisplayedStation).StationToken;
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes by token when one is present, matching Equals for stations that have a token.
            if (!String.IsNullOrEmpty(StationToken))
                return StationToken.GetHashCode();

            return base.GetHashCode();
        }

        internal static void RemovePin(string stationId)
        {
            // Does nothing when no tile with this station id is pinned.
            ShellTile tile = GetStationTile(stationId);
            if (tile != null)
                tile.Delete();
        }

        internal bool IsPinned()
        {
            if (StationModel != null)
            {
                // Pinned means an active secondary tile's deep link carries this station's Id as
                // its stationToken.
                ShellTile tile = GetStationTile(StationModel.Id);
                return (tile != null);
            }
            else
                return false;
        }
        /// <summary>
        /// The checks run in order: already pinned, no model or Kids Corner active all refuse;
        /// shuffle and blank art allow (blank art uses the default icon); otherwise the art must
        /// already be cached, or pinning waits for the caching callback in the constructor.
        /// </summary>
        internal bool CanPin()
        {
            //already pinned
            if (IsPinned())
                return false;

            if (StationModel == null)
                return false;

            if (IsNotRunningInKidsCorner() == false)
                return false;
            //shuffle can always be pinned
            if (StationModel.IsQuickMix)
                return true;

            //not loaded yet, so can still pin but will use the default icon instead of station art
            if (String.IsNullOrWhiteSpace(StationModel.ArtUrl))
                return true;


            //art is already cached and not about to dissappear
            if (CachedImageWorker.IsCached(StationModel.ArtUrl))
                return true;

            return false;
        }

        internal void RefreshTile()
        {
            // The session's stored now-playing id decides whether this entry is the playing one,
            // independent of the token passed to Load.
            if (StationToken == parent.Session.ReadNowPlayingStationId())
            {
                IsNowPlaying = true;
                bool isAlreadyPlaying = false;
                try
                {
                    // If reading the state throws InvalidOperationException, the entry is marked
                    // not playing, bindings are refreshed and the player is closed;
                    // isAlreadyPlaying stays false, so the else branch also stops the timer.
                    isAlreadyPlaying = (BackgroundAudioPlayer.PlayerState == PlayState.Playing);
                }
                catch (InvalidOperationException)
                {
                    IsNowPlaying = false;
                    NotifyPropertyChanged(() => IsNowPlayingTile);
                    NotifyPropertyChanged(() => CurrentTrackPosition);
                    NotifyPropertyChanged(() => CurrentTrackName);
                    NotifyPropertyChanged(() => CurrentArtist);
                    NotifyPropertyChanged(() => ArtUrl);
                    BackgroundAudioPlayer.Close();
                }

                // When playing, the track is marked started, the timer is created if needed and
                // started, and an immediate tick refreshes the UI.
                if (isAlreadyPlaying)
                {
                    if (trackStarted == false)
                        trackStarted = true;

                    if (timer == null)
                    {
                        timer = new DispatcherTimer();
                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Tick += Timer_Tick;
                    }
                    timer.Start();
                    Timer_Tick(null, null);
                }
                else
                {
                    if (timer != null && timer.IsEnabled)
                        timer.Stop();
                }
            }
            else
            {
                // Another station is playing, so this entry stops polling, stops listening for
                // play state changes and refreshes its bindings to show station data.
                IsNowPlaying = false;
                if (timer != null && timer.IsEnabled)
                    timer.Stop();     
                BackgroundAudioPlayer.PlayStateChanged -=Instance_PlayStateChanged;


                NotifyPropertyChanged(() => IsNowPlayingTile);
                NotifyPropertyChanged(() => CurrentTrackPosition);
                NotifyPropertyChanged(() => CurrentTrackName);
                NotifyPropertyChanged(() => CurrentArtist);
                NotifyPropertyChanged(() => ArtUrl);
            }
        }

        private static ShellTile GetStationTile(string stationId)
        {
            ShellTile tile = null;

            //Gets all tiles (main tile removed)
            IEnumerable<ShellTile> tiles = ShellTile.ActiveTiles.Skip(1);

            foreach (var item in tiles)
            {
                //Gets the same part of the uri as the Tile required. 
                var query = item.NavigationUri.ParseQueryString();
                // A station tile's NavigationUri carries a deepLink parameter holding a relative
                // NowPlaying uri whose own query has stationToken, as CreateTile builds it; the
                // first matching tile is returned.
                if (query.ContainsKey("deepLink"))
                {
                    var uri = query["deepLink"];
                    var itemQuery = new Uri(uri, UriKind.Relative).ParseQueryString();
                    if (stationId == itemQuery["stationToken"])
                    {
                        tile = item;
                        break;
                    }
                }
            }
            return tile;
        }

        private void PinStation()
        {
            if (CanPin())
            {
                Uri medium;
                Uri small;
                string title;

                //so we show the default icon
                if (String.IsNullOrWhiteSpace(StationModel.ArtUrl))
                {
                    medium = new Uri("Assets/Tiles/NoArtMedium.png", UriKind.Relative);
                    small = new Uri("Assets/Tiles/NoArtSmall.png", UriKind.Relative);
                    title = Name;
                }
                else
                {
                    // CanPin has confirmed the art is cached, so its isolated storage path is
                    // rendered into the medium and small tile images.
                    string iso = CachedImageWorker.GetIsoPath(StationModel.ArtUrl);
                    medium = new PinMedium().CreateTileImage(iso);
                    small = new PinSmall().CreateTileImage(iso);
                    title = Name;
                }

                FlipTileData standardTile;

                // For the playing station with a known track, the front shows a rendered
                // now-playing image (or the station image if rendering returns null) and the back
                // shows the station art; without a track name a plain station tile is used.
                if (IsNowPlaying)
                {

                    if (String.IsNullOrWhiteSpace(CurrentTrackName))
                    {
                        standardTile = new FlipTileData
                        {
                            BackgroundImage = medium,
                            SmallBackgroundImage = small,
                            Title = !StationModel.IsQuickMix ? StationModel.Name : AppResources.Shuffle_StationName,
                        };
                    }
                    else
                    {
                        Uri nowPlayingMediumBack = new NowPlayingMedium()
                        .CreateTileImage(CachedImageWorker.GetIsoPath(StationArtUrl), CurrentAlbumArt,
                            CurrentTrackName, CurrentArtist, CurrentAlbumName,
                            !StationModel.IsQuickMix ? StationModel.Name : AppResources.Shuffle_StationName);

                        standardTile = new FlipTileData
                        {
                            BackgroundImage = (nowPlayingMediumBack != null) ? nowPlayingMediumBack : medium,
                            BackBackgroundImage = medium,
                            BackTitle = !StationModel.IsQuickMix ? StationModel.Name : AppResources.Shuffle_StationName,
                            SmallBackgroundImage = small,
                        };
                    }
                    CreateTile(StationToken, Name, StationArtUrl,standardTile);
                }
                else
                {
                    standardTile = new FlipTileData
                    {
                        BackgroundImage = medium,
                        SmallBackgroundImage = small,
                        Title = title
                    };
                    CreateTile(StationToken, Name, StationArtUrl, standardTile);


                }
            }
        }

        private void CreateTile(string stationToken, string stationName, string stationArtUrl, FlipTileData tileData)
        {
            try
            {

                // The NowPlaying path is URL-encoded so its own query survives as the single
                // deepLink value that GetStationTile later parses.
                var encoded = HttpUtility.UrlEncode(NowPlaying.Path(stationToken, stationName, stationArtUrl,
                     true).ToString());
                // The last argument of ShellTile.Create is false, so the tile is created without
                // wide tile support.
                ShellTile.Create(MainPage.Path(encoded), tileData, false);

            }


            catch (InvalidOperationException)
            {
                // Generally means the disk is full. Don't pin if we can't save the image.
            }
        }

        void Instance_PlayStateChanged(object sender, EventArgs e)
        {
            // Every play state change re-evaluates this entry against the session's now-playing
            // id.
            RefreshTile();
        }

        void Timer_Tick(object sender, EventArgs e)
        {

            // Ticks do work only while now playing. With a track, bindings are refreshed; in state
            // Unknown with no track, playback is treated as ended, so the flags are cleared and
            // the timer stops.
            if(IsNowPlaying)
            {
                try
                {
                    if(BackgroundAudioPlayer != null && BackgroundAudioPlayer.Track != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                NotifyPropertyChanged(() => IsNowPlayingTile);
                                NotifyPropertyChanged(() => CurrentTrackPosition);
                                NotifyPropertyChanged(() => CurrentTrackName);
                                NotifyPropertyChanged(() => CurrentArtist);
                                NotifyPropertyChanged(() => ArtUrl);

                            });
                    }
                    else if (BackgroundAudioPlayer != null && BackgroundAudioPlayer.PlayerState == PlayState.Unknown &&
                        BackgroundAudioPlayer.Track == null)
                    {
                        trackStarted = false;
                        IsNowPlaying = false;
                        if (timer != null && timer.IsEnabled)
                            timer.Stop();

                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                NotifyPropertyChanged(() => IsNowPlayingTile);
                                NotifyPropertyChanged(() => CurrentTrackPosition);
                                NotifyPropertyChanged(() => CurrentTrackName);
                                NotifyPropertyChanged(() => CurrentArtist);
                                NotifyPropertyChanged(() => ArtUrl);

                            });
                    }

                }

                catch 
                {
                    // Any error while reading the player stops polling, closes the player
                    // (ignoring its own errors) and marks the entry not playing.
                    if (timer != null && timer.IsEnabled)
                        timer.Stop();
                    try
                    {
                    BackgroundAudioPlayer.Close();


                    }
                    catch { }

                    IsNowPlaying = false;
                    NotifyPropertyChanged(() => IsNowPlayingTile);
                    NotifyPropertyChanged(() => CurrentTrackPosition);
                    NotifyPropertyChanged(() => CurrentTrackName);
                    NotifyPropertyChanged(() => CurrentArtist);
                    NotifyPropertyChanged(() => ArtUrl);

                }
            }



        }

        private void DeleteStationAction()
        {
            //Note Shuffle can't be deleted
            parent.RunningOperationCount++;
            // The counter is raised before the call and lowered at the end of the callback. On an
            // auth or clock error: 0 to 1, sign-in adds 1 to 2, the end of the callback lowers it
            // to 1, sign-in completion lowers it to 0, and the retry takes it back up to 1 and
            // then down to 0.
            parent.Model.DeleteStation(StationToken, (exception, response) =>
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (exception != null)
                    {
                        if (exception is ServerResponseException)
                        {
                            if ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                            {
                                parent.RunningOperationCount++;
                                // The retry runs after sign-in completes whatever its success
                                // value, and calls the whole deletion again.
                                parent.SignInUser(success =>
                                {
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        parent.RunningOperationCount--;
                                        DeleteStationAction();
                                    });
                                }, null);
                            }
                            else
                                parent.PerformCommonErrorHandling(exception);
                        }
                        else
                            parent.PerformCommonErrorHandling(exception);

                    }
                    else
                    {
                        //if station being played 
                        try
                        {
                            // If the deleted station is the one playing, the player's track and
                            // the stored session are cleared; any error here is ignored so removal
                            // still happens.
                            var stationId = parent.Session.ReadNowPlayingStationId();
                            if (StationToken == stationId)
                            {
                                BackgroundAudioPlayer.Track = null;
                                parent.Session.DeleteStationSession();
                            }
                        }
                        catch { }
                        // The station is removed from whichever list view models exist, then any
                        // pinned tile for its Id is deleted.
                        if (App.MainVm != null)
                            App.MainVm.RemoveStation(this);
                        if (App.AllStationsVm != null)
                            App.AllStationsVm.RemoveStation(this);
                        RemovePin(StationModel.Id);



                    }
                    parent.RunningOperationCount--;
                });

            });
        }
    }
}
