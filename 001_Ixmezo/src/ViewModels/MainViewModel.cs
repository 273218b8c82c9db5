/*
 * Backs the main page: it builds up to six recent-station tiles plus a separate shuffle (QuickMix)
 * tile, a genre list and up to 20 artists from the phone's media library, and exposes commands
 * that navigate or stop playback. Loading starts at UpdateRecentStations, which runs
 * LoadRecentStations on a background task. Its server callback moves to the dispatcher and fills
 * the tiles. When fewer than six stations or no shuffle station came back, it goes on through
 * FetchMoreRecentStations and AddMoreRecentStations using the full station list, and LoadGenres
 * follows. RunningOperationCount, from the base view model, is raised before each asynchronous
 * step and lowered when that step ends, so paths have to keep these paired. recentStationsField,
 * stationList, shuffleStation and the now-playing token are shared by these callbacks and by both
 * RemoveStation overloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone.BackgroundAudio;

using Ixmezo.CommandBinding;
using Ixmezo.Resources;
using Ixmezo.ImageCaching;
using Ixmezo.Views;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;

namespace Ixmezo.ViewModels
{
    /// <summary>
    /// Main page view model; the recent-station, shuffle, genre and library state below is filled
    /// by chained asynchronous callbacks rather than in the constructor.
    /// </summary>
    public class MainViewModel : AutoCompleteViewModel
    {
        // constant strings
        const string RadioString = " radio";
        /// <summary>
        /// Compared with an artist's ToString() so the library view leaves out artists reported
        /// under this placeholder name.
        /// </summary>
        const string UnknownString = "Unknown";
        /// <summary>
        /// Caps the recent-station tiles: RecentStations returns at most this many, and the load
        /// and top-up logic keeps fetching until this many are filled.
        /// </summary>
        const int MaximumNumberOfDisplayedRecentStations = 6;

        // fields
        ICommand bookmarksCommandField;
        ICommand settingsCommandField;
        ICommand stopStationCommandField;
        ICommand viewAllStationsCommandField;
        ICommand editQuickMixCommandField;

        /// <summary>
        /// The QuickMix station, kept apart from the recent tiles; it is set by LoadRecentStations
        /// or AddMoreRecentStations, and it is inserted into the tiles only when it is the
        /// now-playing station.
        /// </summary>
        DisplayedStation shuffleStation;

        /// <summary>
        /// Backing list of recent tiles; it can grow past six after AddMoreRecentStations, but the
        /// RecentStations getter only exposes the first six.
        /// </summary>
        ObservableCollection<DisplayedStation> recentStationsField;
        ObservableCollection<DisplayedCategory> genres;
        /// <summary>
        /// Every recent station the server returned, with no size limit and no duplicate Ids;
        /// LoadUserLibraryView uses it to leave out artists that already have a "&lt;artist&gt;
        /// radio" station.
        /// </summary>
        ObservableCollection<Station> allRecentStations;

        /// <summary>
        /// Read from the session at the start of Load and LoadRecentStations; a station whose token
        /// equals it is the one treated as now playing and placed first.
        /// </summary>
        string nowPlayingStationTokenField;

        bool firstGetIsUserLibraryEmpty = true;

        /// <summary>
        /// Full station list from AllStationsViewModel; it stays null until FetchMoreRecentStations
        /// or RemoveStation(DisplayedStation) receives one, and AddMoreRecentStations does nothing
        /// while it is null.
        /// </summary>
        List<Station> stationList;
        List<DisplayedLibraryArtist> allLibraryArtists;

        /// <summary>
        /// True between UpdateRecentStations and Unload; while it is set, Load leaves genre loading
        /// to the recent-station chain.
        /// </summary>
        bool isViewLoading;
        /// <summary>
        /// Shared by LoadGenres and LoadGenresCallback so the callback knows how many WebException
        /// retries remain.
        /// </summary>
        int loadGenresRetries;

        IBackgroundAudioPlayer backgroundAudioPlayer;

        DispatcherTimer dt;

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        /// <param name="uiOperations">The UI operations implementation.</param>
        /// <param name="session">The session manager.</param>
        /// <param name="model">The model.</param>
        public MainViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, IBackgroundAudioPlayer backgroundAudioPlayer)
            : base(uiOperations, session, model, false)
        {
            // The cleanup runs on a pool thread and is not awaited, so construction doesn't wait
            // for old art images to be deleted.
            this.backgroundAudioPlayer = backgroundAudioPlayer;
            Task.Run(() =>
            {
                // delete old art images
                CachedImageWorker.DeleteOldCachedImages();
            });
        }

        #region Properties

        public IBackgroundAudioPlayer BackgroundAudioPlayer
        {
            get { return backgroundAudioPlayer; }
        }

        public bool IsShuffleEnabled
        {
            // Shuffle is offered only when a QuickMix station exists and the backing list holds
            // more than one tile; for example, a shuffle station with a single recent tile gives
            // false.
            get { return shuffleStation != null && (recentStationsField != null && recentStationsField.Count > 1); }
        }

        public ICommand BookmarksCommand
        {
            get
            {
                if(bookmarksCommandField == null)
                {
                    bookmarksCommandField = new DelegateCommand(param =>
                        {
                        });
                }
                return bookmarksCommandField;
            }
        }

        public ICommand SettingsCommand
        {
            get
            {
                if(settingsCommandField == null)
                {
                    // The command is built once, on first read, and cached in the field.
                    settingsCommandField = new DelegateCommand(param =>
                        {
                            this.ViewSettings();
                        });
                }
                return settingsCommandField;
            }
        }

        /// <summary>
        /// Gets the command that views the sleep timer settings.
        /// </summary>
        public ICommand SleepTimerCommand
        {
            get
            {
                // A new command object is built on every read, unlike the cached commands around
                // it.
                return new DelegateCommand(o =>
                    {
                        UiOperations.NavigateTo(SettingsSleepTimer.Path);
                    });
            }
        }

        /// <summary>
        /// Gets the command that stops the playing station.
        /// </summary>
        public ICommand StopStationCommand
        {
            get
            {
                if(stopStationCommandField == null)
                {
                    stopStationCommandField = new DelegateCommand(param =>
                        {
                            // Any exception from the player or the session cleanup is swallowed,
                            // so the command never fails toward the UI.
                            try
                            {
                                // if there is a now playing station, stop it
                                if(this.BackgroundAudioPlayer.Track != null)
                                {
                                    // clear sleep timers
                                    RalroZa.SleepFunction.SleepTimer.ClearExpiredTimer();

                                    // stop the music playback
                                    this.BackgroundAudioPlayer.Close();

                                    // Raised right after closing so bindings re-read
                                    // IsStationPlaying, which now sees no track.
                                    NotifyPropertyChanged(() => this.IsStationPlaying);

                                    // clear the now playing station id
                                    SessionHelper.DeleteStationSession();

                                    // update station item UI
                                    if (App.AllStationsVm != null)
                                    {
                                        // An empty token marks that no station in the all-stations
                                        // view is now playing.
                                        App.AllStationsVm.RefreshNowPlaying("");
                                    }

                                    // Tile refresh is queued on the dispatcher because tiles are
                                    // UI-bound; only the first tile is refreshed, since a
                                    // now-playing station is always inserted at index 0.
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                        {
                                            if (RecentStations != null)
                                            {
                                                var firstRecentStation = RecentStations.FirstOrDefault();
                                                if (firstRecentStation != null) { firstRecentStation.RefreshTile(); }
                                            }
                                        });
                                }
                            }
                            catch(Exception)
                            {
                            }
                        });
                }
                return stopStationCommandField;
            }
        }

        public bool IsStationPlaying
        {
            get
            {
                // Reading Track can throw, for example when the background player is not
                // available; that case counts as not playing.
                try
                {
                    if(this.BackgroundAudioPlayer.Track != null)
                    {
                        return true;
                    }
                }
                catch { }
                return false;
            }
        }

        public ICommand EditQuickMixCommand
        {
            get
            {
                if(editQuickMixCommandField == null)
                {
                    editQuickMixCommandField = new DelegateCommand(o =>
                    {
                        NowNavigateTo(SettingsShuffle.Path);
                    });
                }
                return editQuickMixCommandField;
            }
        }

        public ICommand ViewAllStationsCommand
        {
            get
            {
                if(viewAllStationsCommandField == null)
                {
                    viewAllStationsCommandField = new DelegateCommand(param =>
                    {
                        this.ViewAllStations();
                    });
                }
                return viewAllStationsCommandField;
            }
        }

        public ICommand PlayShuffleCommand
        {
            get
            {
                // Null until a QuickMix station has been found; LoadRecentStations and
                // AddMoreRecentStations raise a change for this property when they set it.
                if(shuffleStation != null)
                {
                    return shuffleStation.PlayStationCommand;
                }
                return null;
            }
        }

        public DisplayedStation ShuffleStation
        {
            get
            {
                return shuffleStation;
            }
        }

        public string ShuffleArtUrl
        {
            get
            {
                if(shuffleStation != null)
                {
                    return shuffleStation.StationArtUrl;
                }
                return null;
            }
        }

        public string NowPlayingStationToken
        {
            get
            {
                return nowPlayingStationTokenField;
            }
        }

        public ObservableCollection<DisplayedStation> RecentStations
        {
            get
            {
                // Returns a fresh collection on each read, so callers that add to or remove from
                // it don't change recentStationsField; with nine backed tiles, only indexes 0 to 5
                // are copied.
                if(recentStationsField != null)
                {
                    // return the first six stations
                    ObservableCollection<DisplayedStation> items = new ObservableCollection<DisplayedStation>();
                    for(int i = 0; i < Math.Min(MaximumNumberOfDisplayedRecentStations, recentStationsField.Count); i++)
                    {
                        items.Add(recentStationsField[i]);
                    }
                    return items;
                }
                return null;
            }
            set
            {
                SetProperty(ref this.recentStationsField, value, "RecentStations");
            }
        }

        public ObservableCollection<Station> AllRecentStations
        {
            get { return allRecentStations; }
            set { SetProperty(ref this.allRecentStations, value, "AllRecentStations"); }
        }

        public ObservableCollection<DisplayedCategory> Genres
        {
            get { return genres; }
            set { SetProperty(ref this.genres, value, "Genres"); }
        }

        public List<DisplayedLibraryArtist> AllLibraryArtists
        {
            get { return allLibraryArtists; }
            set 
            { 
                // IsUserLibraryEmpty is derived from this list, so its change is raised along with
                // it.
                SetProperty(ref allLibraryArtists, value, "AllLibraryArtists");
                NotifyPropertyChanged(() => this.IsUserLibraryEmpty);
            }
        }

        public bool IsUserLibraryEmpty
        {
            get 
            { 
                // Null, meaning not loaded yet, and an empty list both count as an empty library.
                if(AllLibraryArtists == null || AllLibraryArtists.Count == 0)
                    return true;
                return false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the current kids-corner state with the app-wide copy, stores the new value and
        /// returns true only on a change, so a second call with nothing changed returns false.
        /// </summary>
        public bool KidsCornerChanged()
        {
            bool isNotInKidsCorner = IsNotRunningInKidsCorner();
            if (isNotInKidsCorner != App.IsNotInKidsCorner)
            {
                App.IsNotInKidsCorner = isNotInKidsCorner;
                return true;
            }
            return false;
        }

        #endregion

        #region Methods

        public override void OnNavigateFrom()
        {
            // empty, nothing needs to be done
        }

        public override void OnNavigateTo()
        {
            // Passing false makes UpdateRecentStations also rebuild the media-library artists,
            // which its default skips.
            base.OnNavigateTo();
            UpdateRecentStations(false);
        }

        public void LoadUserLibraryView()
        {
            // Each path below takes this increment off once: inside the dispatcher call when there
            // are artists to show, or at the end when there are none.
            RunningOperationCount += 1;
            List<Artist> sortedArtists = new List<Artist>();
            using (var mediaLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary())
            {
                // sort artists by number of tracks
                sortedArtists = mediaLibrary.Artists.OrderByDescending(artist => artist.Songs.Count).ToList();

                // remove blank, unknown or album-less artists and artists that already have a station
                if (AllRecentStations != null && AllRecentStations.Count > 0)
                {
                    // After RemoveAt, setting j to the count ends the inner loop, and i-- makes
                    // the outer loop look again at the index that now holds the next artist; for
                    // [A, Unknown, B], removing index 1 leaves i at 0, and the next pass checks B
                    // at index 1.
                    for (int i = 0; i < sortedArtists.Count; i++)
                    {
                        for (int j = 0; j < AllRecentStations.Count; j++)
                        {
                            if (string.IsNullOrEmpty(sortedArtists[i].ToString()) ||
                                sortedArtists[i].ToString() == UnknownString ||
                                sortedArtists[i].Albums.Count == 0 ||
                                AllRecentStations[j].Name.ToLower() == sortedArtists[i].Name.ToLower() + RadioString)
                            {
                                sortedArtists.RemoveAt(i);
                                j = AllRecentStations.Count;
                                i--;
                            }
                        }
                    }
                }
            }

            // only display the first 20 artists
            sortedArtists = sortedArtists.Take(20).ToList();

            // create the displayed artist models (with thumbs)
            if (sortedArtists != null && sortedArtists.Any())
            {
                // BitmapImage is a UI object, so the thumbnails and the new artist list are built
                // on the dispatcher, and the operation count is lowered there, after the list is
                // set.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        List<DisplayedLibraryArtist> tmpAllLibraryArtists = new List<DisplayedLibraryArtist>();
                        foreach (Artist artist in sortedArtists)
                        {
                            try
                            {
                                BitmapImage tmpBitmapImage = null;
                                // Takes the first album that reports art; an artist with no such
                                // album gets a null image.
                                Album album = (artist.Albums == null || !artist.Albums.Any(a=>a.HasArt)) ? null : artist.Albums.First(a=>a.HasArt);
                                if (album != null)
                                {
                                    // using statement needed to close the stream
                                    using (Album tmpAlbum = album)
                                    {
                                        if (tmpAlbum.HasArt)
                                        {
                                            using (Stream bitmapIconStream = tmpAlbum.GetThumbnail())
                                            {
                                                if (bitmapIconStream != null)
                                                {
                                                    tmpBitmapImage = new BitmapImage();
                                                    tmpBitmapImage.SetSource(bitmapIconStream);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Each artist is added once, with or without a thumbnail; a
                                // failure while reading art only costs that artist its image.
                                tmpAllLibraryArtists.Add(new DisplayedLibraryArtist(this, Model, artist, tmpBitmapImage));
                            }
                            catch
                            {
                                tmpAllLibraryArtists.Add(new DisplayedLibraryArtist(this, Model, artist, null));
                            }
                        }
                        AllLibraryArtists = tmpAllLibraryArtists;
                        RunningOperationCount -= 1;
                    });
                return;
            }

            // finish running operation if there are no artists to display
            RunningOperationCount -= 1;
            // An empty list, not null, is set; IsUserLibraryEmpty treats both as empty.
            AllLibraryArtists = new List<DisplayedLibraryArtist>();
        }

        /// <summary>
        /// Loads the user's recent stations.
        /// </summary>
        /// <param name="completedCallback">The callback to run on completeion.</param>
        public void LoadRecentStations(Action<Exception> completedCallback = null, bool ignoreUserTracks = false)
        {
            // The token is read before the request so the callback can compare each returned
            // station against it.
            nowPlayingStationTokenField = Session.ReadNowPlayingStationId();
            Model.UserGetRecentStations(Session.UserId, (ex, stations) =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Takes off the increment made by UpdateRecentStations before the
                            // LoadRecentStations call; the fetch paths below add their own.
                            RunningOperationCount -= 1;

                            // update the recently accessed stations
                            if(stations != null)
                            {
                                // get new stations collection
                                ObservableCollection<DisplayedStation> newStations = new ObservableCollection<DisplayedStation>();
                                // Reuses the existing collection, so stations from earlier loads
                                // stay and only unseen Ids are appended.
                                ObservableCollection<Station> allStations = AllRecentStations ?? new ObservableCollection<Station>();
                                foreach(Station station in stations)
                                {
                                    // add to the all stations collection (if it doesnt exist)
                                    if(!allStations.Any(s => s.Id == station.Id))
                                    {
                                        allStations.Add(station);
                                    }

                                    // add to recently accessed stations results
                                    if(newStations.Count < MaximumNumberOfDisplayedRecentStations)
                                    {
                                        if(!station.IsQuickMix)
                                        {
                                            // The now-playing station goes to the front and is
                                            // loaded at once; for a reply [B, C, D] with C
                                            // playing, the tiles become [C, B, D].
                                            if(station.StationToken == NowPlayingStationToken)
                                            {
                                                DisplayedStation nowPlayingStation = new DisplayedStation(this, station, this.BackgroundAudioPlayer, true);
                                                newStations.Insert(0, nowPlayingStation);
                                                nowPlayingStation.Load(NowPlayingStationToken);
                                            }
                                            else
                                            {
                                                newStations.Add(new DisplayedStation(this, station, this.BackgroundAudioPlayer, false));
                                            }
                                        }
                                        else
                                        {
                                            // A QuickMix station never takes a normal tile slot;
                                            // it becomes the shuffle tile and is placed at index 0
                                            // only when it is now playing.
                                            shuffleStation = new DisplayedStation(this, station, this.BackgroundAudioPlayer, station.StationToken == NowPlayingStationToken);
                                            NotifyPropertyChanged(() => this.PlayShuffleCommand);
                                            NotifyPropertyChanged(() => this.ShuffleArtUrl);

                                            // add shuffle to front of collection if now playing station
                                            if(shuffleStation.IsNowPlaying)
                                            {
                                                newStations.Insert(0, shuffleStation);
                                                shuffleStation.Load(NowPlayingStationToken);
                                            }
                                        }
                                    }
                                }
                                AllRecentStations = allStations;
                                // Assigned to the field, not the property, so no RecentStations
                                // change is raised until one of the branches below decides to
                                // raise it.
                                recentStationsField = newStations;

                                NotifyPropertyChanged(() => this.IsShuffleEnabled);

                                // fetch more recently accessed stations if any tiles havent been loaded
                                if(newStations.Count < MaximumNumberOfDisplayedRecentStations || shuffleStation == null)
                                {
                                    // With six tiles already filled and only the shuffle station
                                    // missing, the tiles are shown now instead of after the fetch.
                                    if(newStations.Count >= MaximumNumberOfDisplayedRecentStations)
                                    {
                                        NotifyPropertyChanged(() => this.RecentStations);
                                    }
                                    RunningOperationCount += 1;
                                    FetchMoreRecentStations(completedCallback);
                                }
                                else
                                {
                                    NotifyPropertyChanged(() => this.RecentStations);
                                    if (completedCallback != null) { completedCallback(null); }
                                    // Genres are loaded only after the tiles are settled; the
                                    // fetch path starts this from its own success callback
                                    // instead.
                                    LoadGenres(this.LoadGenresCallback);
                                }
                            }
                            else
                            {
                                // A failed or empty reply still goes on to build tiles from the
                                // full station list.
                                RunningOperationCount += 1;
                                FetchMoreRecentStations(completedCallback);
                            }

                            // Load user media library because it is not loaded after the station list is loaded
                            if (!ignoreUserTracks)
                            {
                                // This runs on every reply, whichever branch was taken above.
                                LoadUserLibraryView();
                            }
                        });
                });
        }

        public void Load(bool resetSearchText = true, bool isReset = false)
        {
            // kids corner changed
            bool kidsCornerChanged = false;

            // read now playing station id
            nowPlayingStationTokenField = Session.ReadNowPlayingStationId();

            // Do not check kids corner if pivot is reset
            if(!isReset)
            {
                // check for kids corner change ifneeded
                if(resetSearchText)
                {
                    // Kids-corner state is checked only for a normal load that also resets the
                    // search text; reset loads and loads that keep the search text skip it.
                    kidsCornerChanged = KidsCornerChanged();
                }
            }

            // force the station tiles to refresh when playback is stopped
            if(this.BackgroundAudioPlayer.PlayerState == PlayState.Stopped && !kidsCornerChanged)
            {
                // Reusing this flag makes every tile reload when playback is stopped, just as
                // after a kids-corner change.
                kidsCornerChanged = true;
            }

            // reset the search text
            if(resetSearchText)
            {
                // SearchText is a bound property, so it is cleared on the dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.SearchText = string.Empty;
                });
            }

            // load recently accessed stations
            if(RecentStations != null)
            {
                // Only the first six tiles are loaded, since RecentStations exposes no more.
                foreach(DisplayedStation displayedStation in RecentStations)
                {
                    displayedStation.Load(NowPlayingStationToken, kidsCornerChanged);
                }
            }

            // load the genres if needed
            if(!isViewLoading)
            {
                // Genres are requested here only when no recent-station load is under way and none
                // are shown yet; otherwise the recent-station chain loads them.
                if(Genres == null || Genres.Count == 0)
                {
                    this.LoadGenres(this.LoadGenresCallback);
                }
            }
        }

        /// <summary>
        /// Updates the recent stations.
        /// </summary>
        public void UpdateRecentStations(bool ignoreUserTracks = true)
        {
            // indicate the view is loading
            isViewLoading = true;

            // determine if kids corner is running
            KidsCornerChanged();

            // update tiles
            RunningOperationCount += 1;
            
            // add event handler for changed notification
            try
            {                
                // Removing before adding keeps a single subscription when this method is called
                // more than once.
                backgroundAudioPlayer.PlayStateChanged -= Instance_PlayStateChanged;
                backgroundAudioPlayer.PlayStateChanged += Instance_PlayStateChanged;
            }
            catch { }

            // LoadRecentStations runs on a pool thread; it moves all UI changes onto the
            // dispatcher itself.
            Task.Run(() =>
            {
                this.LoadRecentStations(null, ignoreUserTracks);
            });
        }

        /// <summary>
        /// Unloads the displayed stations and stops listening for playback changes.
        /// </summary>
        public void Unload()
        {
            // indicate the view has unloaded
            isViewLoading = false;

            // unload loaded stations
            ObservableCollection<DisplayedStation> tmpStationModels = RecentStations;
            // RecentStations is a copy of the first six entries, so tiles beyond those are not
            // unloaded here.
            if(tmpStationModels != null)
            {
                foreach(DisplayedStation stationModel in tmpStationModels)
                {
                    stationModel.Unload();
                }
            }
            
            try
            {                
                // Unsubscribing stops IsStationPlaying notifications while the page is gone;
                // UpdateRecentStations subscribes again.
                backgroundAudioPlayer.PlayStateChanged -= Instance_PlayStateChanged;
            }
            catch{}

            // clear running operations
            RunningOperationCount = 0;
        }

        public void ViewAllStations()
        {
            UiOperations.NavigateTo(AllStations.Path);
        }

        public void ViewSettings()
        {
            UiOperations.NavigateTo(Views.Settings.Path);
        }

        public void LoadGenres(Action<Exception, IEnumerable<Category>> callback, int retries = 3)
        {
            // LoadGenresCallback takes this increment off, whether the data came from the cache or
            // from the server.
            RunningOperationCount += 1;
            // Stored in the field so the callback can read it after the request returns.
            this.loadGenresRetries = retries;
            
            if((App.Cache != null) && App.Cache.ContainsKey("GenreStations"))
            {
                // On a cache hit the callback runs right away on the calling thread, before
                // LoadGenres returns.
                callback(null, App.Cache["GenreStations"] as IEnumerable<Category>);
            }
            else
            {
                Model.StationGetGenreStations(callback);
            }
        }

        public void LoadGenresCallback(Exception exception, IEnumerable<Category> resp)
        {
            RunningOperationCount -= 1;
            if(resp != null)
            {
                // Only the first successful reply is cached, so later calls to LoadGenres skip the
                // server for the rest of the run.
                if((App.Cache != null) && !App.Cache.ContainsKey("GenreStations"))
                {
                    App.Cache.Add("GenreStations", resp);
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    var tmpGenres = new ObservableCollection<DisplayedCategory>();
                    foreach(Category category in resp)
                    {
                        tmpGenres.Add(new DisplayedCategory(this, category));
                    }
                    // The list is built in full and then assigned, so bindings receive one change
                    // for the new collection.
                    this.Genres = tmpGenres;
                });

                return;
            }
            else if(exception != null)
            {
                if(exception is WebException)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Retries continue until the count reaches zero; after that, the next
                            // WebException goes to the common error handling.
                            if(loadGenresRetries > 0)
                            {
                                DispatcherTimer timer = new DispatcherTimer();
                                // Integer division makes each wait longer than the last: with the
                                // default of 3 retries, the waits are 2, 3 and then 6 seconds.
                                timer.Interval = TimeSpan.FromSeconds(6 / loadGenresRetries);
                                timer.Tick += (o, e) =>
                                {
                                    timer.Stop();
                                    // The retry passes one fewer, and LoadGenres stores it again
                                    // in loadGenresRetries for the next callback.
                                    LoadGenres(this.LoadGenresCallback, (loadGenresRetries - 1));
                                };
                                timer.Start();
                                return;
                            }

                            this.PerformCommonErrorHandling(exception);
                        });

                    return;
                }
                else if(exception is ServerResponseException)
                {
                    var response = (exception as ServerResponseException).Response;

                    // partner auth has expired, re-login
                    if(response.Code == ErrorCode.InvalidAuthToken || response.Code == ErrorCode.TimeOutOfSync)
                    {
                        RunningOperationCount += 1;
                        SignInUser(success =>
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        // Takes off the sign-in increment; the repeated LoadGenres
                                        // adds its own.
                                        RunningOperationCount -= 1;
                                        LoadGenres(this.LoadGenresCallback);
                                    });
                            });
                        return;
                    }
                }
                this.PerformCommonErrorHandling(exception);
            }
        }

        /// <summary>
        /// Removes the specified station from the collection of recently listened to stations.
        /// </summary>
        /// <param name="stationToken">The string representation of the station to remove.</param>
        internal void RemoveStation(string stationToken)
        {
            // The server delete runs without waiting, and once it answers the recent stations are
            // reloaded whether or not it failed.
            Model.UserDeleteRecentStation(Session.UserId, stationToken, exception =>
                {
                    this.UpdateRecentStations();
                });

            if(App.AllStationsVm != null)
            {
                App.AllStationsVm.GetAllStations((exc, stations) =>
                    {
                        if(exc == null)
                        {
                            // The station is looked up by token in the full list so the same
                            // Station instance can be taken out of stationList.
                            List<Station> tmpStations = stations.ToList();
                            Station stationToRemove = null;
                            foreach(Station station in tmpStations)
                            {
                                if(station.StationToken == stationToken)
                                {
                                    stationToRemove = station;
                                    break;
                                }
                            }

                            if(stationToRemove != null)
                            {
                                // stationList is still null if no full station list was ever
                                // fetched.
                                if(stationList != null)
                                {
                                    stationList.Remove(stationToRemove);
                                }
                                // Removal uses a new DisplayedStation for that station and depends
                                // on the equality DisplayedStation defines, as Contains does in
                                // AddMoreRecentStations.
                                recentStationsField.Remove(new DisplayedStation(this, stationToRemove, this.BackgroundAudioPlayer, false));

                                // The tiles are topped up from stationList when the removal leaves
                                // fewer than six; that does nothing while stationList is null.
                                if(recentStationsField.Count < MaximumNumberOfDisplayedRecentStations)
                                {
                                    this.AddMoreRecentStations(null);
                                }

                                NotifyPropertyChanged(() => this.RecentStations);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Removes the specified displayed station from the collection of recently listened to stations.
        /// </summary>
        /// <param name="displayedStation">The displayed station to delete.</param>
        internal override void RemoveStation(DisplayedStation displayedStation)
        {
            // A QuickMix station is never deleted on the server here; it is only taken out of the
            // local tiles below.
            if(!displayedStation.IsQuickMix)
            {
                Model.UserDeleteRecentStation(Session.UserId, displayedStation.StationToken, exception =>
                    {
                        // Once the server delete answers, the station is removed from
                        // AllRecentStations by Id, so the library view no longer treats that
                        // artist as having a station.
                        Station stationToDelete = AllRecentStations.Where(s => s.Id == displayedStation.StationModel.Id).FirstOrDefault();
                        AllRecentStations.Remove(stationToDelete);
                        this.UpdateRecentStations();
                    });
                if(App.AllStationsVm != null)
                {
                    App.AllStationsVm.GetAllStations((exc, stations) =>
                        {
                            if(exc == null && stations != null)
                            {
                                // stationList is replaced by the newest full list before the
                                // removed station is taken out of it.
                                stationList = stations.ToList();
                                Station stationToRemove = null;
                                foreach(Station station in stationList)
                                {
                                    if(station.StationToken == displayedStation.StationToken)
                                    {
                                        stationToRemove = station;
                                        break;
                                    }
                                    else if(station.IsQuickMix && stationList.Count < 4 && station.StationToken == NowPlayingStationToken)
                                    {
                                        Session.DeleteStationSession();
                                        DisplayedStation.RemovePin(station.StationToken);
                                        recentStationsField.Remove(new DisplayedStation(this, station, this.BackgroundAudioPlayer, true));
                                        try
                                        {
                                            // Setting the track to null can throw when the
                                            // background player is unavailable; that failure is
                                            // ignored.
                                            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track = null;
                                        }
                                        catch(Exception) {}
                                    }
                                }
                                if(stationToRemove != null)
                                {
                                    stationList.Remove(stationToRemove);
                                }
                            }
                        });
                }
            }
            // The local removal doesn't wait for either callback above, so the tile disappears at
            // once; the top-up then uses whatever stationList holds at this point.
            recentStationsField.Remove(displayedStation);
            if(recentStationsField.Count < MaximumNumberOfDisplayedRecentStations)
            {
                this.AddMoreRecentStations(null);
            }

            NotifyPropertyChanged(() => this.RecentStations);
        }

        #region Helpers

        /// <summary>
        /// Adds more recent stations until the first six stations in the collection are from the all stations list.
        /// </summary>
        /// <param name="completedCallback">The callback to call when stations have been added.</param>
        private void AddMoreRecentStations(Action<Exception> completedCallback = null)
        {
            // With no full station list there is nothing to add from, so the method returns
            // without raising changes or running the callback.
            if(stationList != null)
            {
                // create new recent stations if not existing
                if(RecentStations == null)
                {
                    recentStationsField = new ObservableCollection<DisplayedStation>();
                }

                // add more stations from the list of all stations to the collection of recent stations
                bool shouldNotifyRecentStations = recentStationsField.Count < MaximumNumberOfDisplayedRecentStations;
                DisplayedStation tmpDisplayedStation;
                foreach(Station station in stationList)
                {
                    tmpDisplayedStation = new DisplayedStation(this, station, this.BackgroundAudioPlayer, station.StationToken == NowPlayingStationToken);
                    // Contains checks the full backing list, so stations past the first six are
                    // not added again. Equality comes from DisplayedStation.
                    if(!recentStationsField.Contains(tmpDisplayedStation) && !station.IsQuickMix)
                    {
                        // The now-playing station is placed first only while fewer than six tiles
                        // exist; otherwise it is appended like the others.
                        if(station.StationToken == NowPlayingStationToken && recentStationsField.Count < MaximumNumberOfDisplayedRecentStations)
                        {
                            recentStationsField.Insert(0, tmpDisplayedStation);
                            tmpDisplayedStation.Load(NowPlayingStationToken);
                        }
                        else
                        {
                            recentStationsField.Add(tmpDisplayedStation);
                        }
                    }
                    else if(station.IsQuickMix && shuffleStation == null)
                    {
                        shuffleStation = tmpDisplayedStation;
                        NotifyPropertyChanged(() => this.PlayShuffleCommand);
                        NotifyPropertyChanged(() => this.ShuffleArtUrl);

                        // add shuffle to front of collection if now playing station
                        if(station.StationToken == NowPlayingStationToken)
                        {
                            // As in LoadRecentStations, a now-playing shuffle station also takes
                            // the first tile.
                            recentStationsField.Insert(0, tmpDisplayedStation);
                        }
                    }
                }

                // if needed, update the recent stations
                if(shouldNotifyRecentStations)
                {
                    NotifyPropertyChanged(() => this.RecentStations);
                }
                
                // Raised every time, since the tile count or the shuffle station may have changed.
                NotifyPropertyChanged(() => this.IsShuffleEnabled);
                
                // invoke attempted add callback
                if(completedCallback != null) { completedCallback(null); }
            }
        }

        /// <summary>
        /// Fetches more recent stations asynchronously until the first six stations are from the all stations list.
        /// </summary>
        /// <param name="completedCallback">The callback to call when stations have been added.</param>
        private void FetchMoreRecentStations(Action<Exception> completedCallback = null, int retries = 3)
        {
            // fetch list of stations to add to the recent stations
            if(stationList == null || stationList.Count() == 0 || shuffleStation == null)
            {
                // get all stations if needed (used for displaying recents)
                if(App.AllStationsVm == null)
                {
                    // The shared all-stations view model is created on first need and kept on App
                    // for later pages.
                    App.AllStationsVm = new AllStationsViewModel(UiOperations, Session, Model, this.BackgroundAudioPlayer);
                }
                App.AllStationsVm.GetAllStations((exception, stations) =>
                    {
                        if(exception == null && stations != null)
                        {
                            // This takes off the increment made by whoever called this fetch. It
                            // is taken off on success, on other errors below, or when the sign-in
                            // path resets the counter.
                            RunningOperationCount -= 1;
                            stationList = stations.ToList();
                            AddMoreRecentStations(completedCallback);
                            // AllRecentStations is replaced by the full list, so the library
                            // filter then checks against every station, not only the recent ones.
                            AllRecentStations = new ObservableCollection<Station>(stations);
                            // Genres load here because the recent-station callback skips
                            // LoadGenres whenever it goes down the fetch path.
                            this.LoadGenres(this.LoadGenresCallback);
                        }
                        else if(exception != null)
                        {
                            if(exception is ServerResponseException)
                            {
                                // Sign-in and retry happen only for these three codes while
                                // retries remain; with the default of 3, a fourth failure with one
                                // of them reaches the handling below.
                                if(retries > 0 && ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync || (exception as ServerResponseException).Response.Code == ErrorCode.InternalError))
                                {
                                    // reset running operations
                                    RunningOperationCount = 0; 
                                    // The counter is cleared and then set to one, and that one
                                    // increment is taken off by the repeated fetch when it ends.
                                    RunningOperationCount += 1;

                                    this.SignInUser(success =>
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                {
                                                    // The fetch is repeated with one retry fewer, so a
                                                    // server that keeps answering one of these codes
                                                    // ends at the error handling below.
                                                    FetchMoreRecentStations(completedCallback, retries - 1);
                                                });
                                        });

                                    return;
                                }
                            }
                            // Takes off the caller's increment on failure. The callback receives
                            // null here too, and the exception goes only to
                            // PerformCommonErrorHandling.
                            RunningOperationCount -= 1;
                            if(completedCallback != null) { completedCallback(null); }
                            this.PerformCommonErrorHandling(exception);
                        }
                    });
            }
            else
            {
                // With the full list and a shuffle station already known, no request is made; the
                // caller's increment is taken off here, and the tiles are topped up straight away.
                RunningOperationCount -= 1;
                AddMoreRecentStations(completedCallback);
            }
        }

        #endregion

        private void Instance_PlayStateChanged(object sender, EventArgs e)
        {
            // Lets bindings re-read IsStationPlaying, which checks the player's current track,
            // whenever playback starts, pauses or stops.
            NotifyPropertyChanged(() => this.IsStationPlaying);
        }

        #endregion
    }
}
