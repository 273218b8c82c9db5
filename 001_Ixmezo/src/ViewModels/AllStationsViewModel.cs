/*
 * Keeps the user's station list for a list page. It fetches stations from the model, sets the
 * quick mix station apart as ShuffleStation, wraps the rest as DisplayedStation items and
 * publishes them through Stations, either flat or grouped by first letter. LoadAllStations is the
 * hub of the class: Load forces a server fetch, while sort changes, removals and GetAllStations
 * reuse the cached allStations when it has entries. Server replies are handled on the UI
 * dispatcher. There, network failures retry on a timer, and certain server errors sign in again
 * before retrying. RunningOperationCount stays raised while a fetch or sign-in is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Ixmezo.CommandBinding;
using Ixmezo.Resources;
using Ixmezo.Views;
using Ixmezo.ImageCaching;
using System.Windows.Threading;
using System.Net;
using System.Windows.Controls;
using System.Net.NetworkInformation;

namespace Ixmezo.ViewModels
{
    public class AllStationsViewModel : AutoCompleteViewModel
    {
        /// <summary>
        /// Regular stations wrapped for display, in the order the server returned them. The quick
        /// mix station is left out of this list and held in ShuffleStation instead. The list is
        /// null until the first successful fetch.
        /// </summary>
        ObservableCollection<DisplayedStation> allDisplayedStations;
        /// <summary>
        /// Every station from the last successful fetch, quick mix included. A non-empty list lets
        /// LoadAllStations skip the server unless a refresh is asked for.
        /// </summary>
        ObservableCollection<Station> allStations;

        /// <summary>
        /// Set from the quick mix station of each fetch; if a reply held several, the last one
        /// stays.
        /// </summary>
        DisplayedStation shuffleStation;
        public DisplayedStation ShuffleStation
        {
            get { return shuffleStation; }
            set { shuffleStation = value; OnPropertyChanged("ShuffleStation"); }
        }

        public AllStationsViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, IBackgroundAudioPlayer backgroundAudioPlayer)
            : base(uiOperations, session, model, false)
        {
            // Starts in date-created order, which the sort command and Load turn into the
            // dateCreated/desc server sort and a flat, ungrouped list.
            SortOrder = AppResources.AllStations_SortOrder_DateCreated;
            this.backgroundAudioPlayer = backgroundAudioPlayer;
        }

        IBackgroundAudioPlayer backgroundAudioPlayer;

        ICommand changeSortOrderCommandField;

        ICommand editQuickMixCommandField;

        string sortOrder;

        /// <summary>
        /// Holds either the flat allDisplayedStations or the letter groups built by AlphaKeyGroup,
        /// depending on SortOrder; IsStationsGrouped tells the view which shape it holds.
        /// </summary>
        IEnumerable stations;
        public IEnumerable Stations
        {
            get { return stations; }
            set
            {
                stations = value;
                OnPropertyChanged("Stations");
            }
        }

        bool isStationsGrouped = false;
        public bool IsStationsGrouped
        {
            get { return isStationsGrouped; }
            set
            {
                isStationsGrouped = value;
                OnPropertyChanged("IsStationsGrouped");
            }
        }

        public string SortOrder
        {
            get { return sortOrder; }
            set
            {
                sortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }

        public bool IsShuffleEnabled
        {
            // True only with at least two regular stations; the quick mix station never counts,
            // since it is never in allDisplayedStations.
            get { return allDisplayedStations != null && allDisplayedStations.Count > 1; }
        }

        public bool HasStations
        {
            // Reports true while the list is still null, so only a loaded list with no entries
            // reads as having no stations.
            get { return allDisplayedStations == null || allDisplayedStations.Count > 0; }
        }

        public ICommand ChangeSortOrderCommand
        {
            get
            {
                if (changeSortOrderCommandField == null)
                {
                    this.changeSortOrderCommandField = new DelegateCommand(param =>
                    {
                        // Toggles between the two sort orders. Because refresh is false, a
                        // non-empty cache is only regrouped, not fetched again, so the sort field
                        // and direction reach the server only when the cache is empty.
                        if (SortOrder == AppResources.AllStations_SortOrder_DateCreated)
                        {
                            SortOrder = AppResources.AllStations_SortOrder_StationName;
                            this.LoadAllStations(false, "stationName", "asc");
                        }
                        else if (SortOrder == AppResources.AllStations_SortOrder_StationName)
                        {
                            SortOrder = AppResources.AllStations_SortOrder_DateCreated;
                            this.LoadAllStations(false, "dateCreated", "desc");
                        }
                    });
                }
                return changeSortOrderCommandField;
            }
        }

        public ICommand EditQuickMixCommand
        {
            get
            {
                if (editQuickMixCommandField == null)
                {
                    this.editQuickMixCommandField = new DelegateCommand(param =>
                    {
                        this.NowNavigateTo(SettingsShuffle.Path);
                    });
                }
                return editQuickMixCommandField;
            }
        }

        public void Load(string nowPlayingStationToken = null)
        {
            // Forces a server fetch with the sort matching SortOrder and three retries. Because a
            // callback is passed, LoadAllStations hands errors to it instead of reporting them, so
            // this callback calls the common error handler itself.
            this.LoadAllStations(true, SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "dateCreated" : "stationName", SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "desc" : "asc", nowPlayingStationToken, (ex, stations) =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (ex != null)
                        {
                            this.PerformCommonErrorHandling(ex);
                        }
                        else
                        {
                            // On success, refreshes the main page's recent stations and marks the
                            // now-playing entry on whichever AllStationsViewModel
                            // App.AllStationsVm holds.
                            if (App.MainVm != null)
                            {
                                App.MainVm.UpdateRecentStations(true);
                            }
                            if (App.AllStationsVm != null)
                            {
                                App.AllStationsVm.RefreshNowPlaying(nowPlayingStationToken);
                            }
                        }
                    });
                }, 3);
        }

        public void GetAllStations(Action<Exception, ObservableCollection<Station>> callback)
        {
            // Does not force a refresh. With a cached list, the callback runs at once with
            // allStations and no server call is made.
            this.LoadAllStations(false, SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "dateCreated" : "stationName", SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "desc" : "asc", null, callback, 3);
        }

        public void RefreshNowPlaying(string stationToken)
        {
            // Does nothing until a list has been loaded.
            if (allDisplayedStations != null)
            {
                // Marks every entry whose token equals stationToken and clears the flag on every
                // other one, so a token that matches no station clears every mark. A flag is
                // written only when its value changes.
                if (this.ShuffleStation != null && stationToken == this.ShuffleStation.StationToken)
                {
                    this.ShuffleStation.IsNowPlaying = true;
                }
                else if (this.ShuffleStation != null && this.ShuffleStation.IsNowPlaying)
                {
                    this.ShuffleStation.IsNowPlaying = false;
                }
                foreach (var station in allDisplayedStations)
                {
                    if (station.StationToken == stationToken)
                    {
                        station.IsNowPlaying = true;
                    }
                    else if (station.IsNowPlaying)
                    {
                        station.IsNowPlaying = false;
                    }
                }
                // Rebuilds Stations from the updated list in the current layout. A SortOrder that
                // is neither value leaves Stations as it was.
                if (SortOrder == AppResources.AllStations_SortOrder_DateCreated)
                {
                    IsStationsGrouped = false;
                    Stations = allDisplayedStations;
                }
                else if (SortOrder == AppResources.AllStations_SortOrder_StationName)
                {
                    IsStationsGrouped = true;
                    Stations = AlphaKeyGroup<DisplayedStation>.CreateGroups(allDisplayedStations, Thread.CurrentThread.CurrentUICulture, s => s.Name, true);
                }
                OnPropertyChanged("Stations");
            }
        }

        internal override void RemoveStation(DisplayedStation displayedStation)
        {
            // Without a loaded list there is nothing to remove from. GetAllStations then reaches
            // the server because the cache is null, and the result is laid out again; the given
            // station is not removed in this branch.
            if (allStations == null || allDisplayedStations == null)
            {
                this.GetAllStations((exc, stations) =>
                    {
                        if (exc == null)
                        {
                            OnPropertyChanged("IsShuffleEnabled");
                            OnPropertyChanged("HasStations");
                            this.LoadAllStations(false, SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "dateCreated" : "stationName", SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "desc" : "asc", null, null, 3);
                        }
                    });
                return;
            }

            // Removes the station from both caches and then lays the list out again. While
            // allStations still has entries, LoadAllStations reuses the cache rather than
            // fetching, but if allStations becomes empty that call goes to the server.
            if (displayedStation != null && displayedStation.StationModel != null)
            {
                allStations.Remove(displayedStation.StationModel);

                allDisplayedStations.Remove(displayedStation);

                OnPropertyChanged("IsShuffleEnabled");
                OnPropertyChanged("HasStations");
                this.LoadAllStations(false, SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "dateCreated" : "stationName", SortOrder == AppResources.AllStations_SortOrder_DateCreated ? "desc" : "asc", null, null, 3);
            }
        }

        /// <summary>
        /// Fetches when refresh is set or the cache is empty; otherwise it lays out the cached
        /// stations. The sortField and sortOrder parameters only shape the server request, while
        /// the SortOrder property decides which layout is shown. Each retry path passes retries
        /// minus one, so one call leads to at most retries + 1 station-list requests.
        /// </summary>
        private void LoadAllStations(bool refresh, string sortField, string sortOrder, string nowPlayingStation = null, Action<Exception, ObservableCollection<Station>> callback = null, int retries = 3)
        {
            // The now-playing mark comes from the session token, read once before the request.
            var nowPlayingStationToken = Session.ReadNowPlayingStationId();
            if (refresh || allStations == null || allStations.Count == 0)
            {
                // Balanced by the decrement at the end of the dispatcher callback, which runs for
                // success, retry and error alike.
                RunningOperationCount++;
                this.Model.UserGetStationList((ex, resp) =>
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (resp != null)
                        {
                            // The new list is built in a fresh collection and swapped in whole, so
                            // the previous list stays in place until the reply has been fully
                            // read.
                            ObservableCollection<DisplayedStation> displayedStations = new ObservableCollection<DisplayedStation>();

                            allStations = new ObservableCollection<Station>();
                            foreach (var station in resp)
                            {
                                allStations.Add(station);
                                if (!station.IsQuickMix)
                                {
                                    // Each wrapper is flagged now-playing when its token equals
                                    // the session's token.
                                    displayedStations.Add(new DisplayedStation(this, station, backgroundAudioPlayer, station.StationToken == nowPlayingStationToken));
                                }
                                else
                                {
                                    ShuffleStation = new DisplayedStation(this, station, backgroundAudioPlayer, station.StationToken == nowPlayingStationToken);
                                }
                            }

                            allDisplayedStations = displayedStations;

                            OnPropertyChanged("IsShuffleEnabled");
                            OnPropertyChanged("HasStations");

                            // The callback runs before Stations is set, so it sees the fresh
                            // allStations while the view still shows the old layout.
                            if (callback != null)
                            {
                                callback(null, allStations);
                            }

                            if (SortOrder == AppResources.AllStations_SortOrder_DateCreated)
                            {
                                IsStationsGrouped = false;
                                Stations = allDisplayedStations;
                            }
                            else if (SortOrder == AppResources.AllStations_SortOrder_StationName)
                            {
                                IsStationsGrouped = true;
                                Stations = AlphaKeyGroup<DisplayedStation>.CreateGroups(allDisplayedStations, Thread.CurrentThread.CurrentUICulture, s => s.Name, true);
                            }
                        }
                        else if (ex is WebException && retries > 0)
                        {
                            // Waits 6 / retries whole seconds before the next try. With three
                            // retries that is 2 s, then 3 s, then 6 s; integer division drops any
                            // fraction.
                            DispatcherTimer timer = new DispatcherTimer();
                            timer.Interval = TimeSpan.FromSeconds(6 / retries);
                            timer.Tick += (o, e) =>
                            {
                                // Stopped on its first tick, so each timer fires once.
                                timer.Stop();
                                LoadAllStations(refresh, sortField, sortOrder, nowPlayingStation, callback, retries - 1);
                            };
                            timer.Start();
                        }
                        else
                        {
                            // Codes 1001 and 13 lead to signing in again and then retrying the
                            // whole load, while retries remain.
                            if (ex is ServerResponseException && retries > 0 && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                            {
                                // Held up while sign-in runs and released in the sign-in callback,
                                // apart from the decrement at the end of this callback.
                                this.RunningOperationCount++;
                                this.SignInUser((success) =>
                                {
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                        {
                                            this.RunningOperationCount--;
                                            // Retries with one retry fewer, so a server that keeps
                                            // refusing ends at the error handling below.
                                            this.LoadAllStations(refresh, sortField, sortOrder, nowPlayingStation, callback, retries - 1);
                                        });
                                }, null);
                            }
                            else
                            {
                                // With a callback, the caller receives the error; without one, the
                                // common handler reports it.
                                if (callback != null)
                                {
                                    callback(ex, null);
                                }
                                else
                                {
                                    this.PerformCommonErrorHandling(ex);
                                }
                            }
                        }
                        // Runs after every branch, including those that scheduled a retry; a retry
                        // takes its own increment when it fetches again.
                        this.RunningOperationCount--;
                    });
                }, sortField, sortOrder);
            }
            else
            {
                // Cache hit: no request is made and RunningOperationCount is left alone. The
                // callback gets the cached allStations synchronously, before the layout is
                // rebuilt.
                if (allDisplayedStations != null)
                {
                    if (callback != null)
                    {
                        callback(null, allStations);
                    }
                    if (SortOrder == AppResources.AllStations_SortOrder_DateCreated)
                    {
                        IsStationsGrouped = false;
                        Stations = allDisplayedStations;
                    }
                    else if (SortOrder == AppResources.AllStations_SortOrder_StationName)
                    {
                        IsStationsGrouped = true;
                        Stations = AlphaKeyGroup<DisplayedStation>.CreateGroups(allDisplayedStations, Thread.CurrentThread.CurrentUICulture, s => s.Name, true);
                    }
                    OnPropertyChanged("Stations");
                }
            }
        }
    }
}
