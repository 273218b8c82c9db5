/*
 * Loads the user's station list and groups the non-QuickMix stations into genre categories with
 * check boxes, then saves the checked station tokens as the shuffle set. The constructor starts
 * the load at once. Results are built on the dispatcher, and the visibility flags then swap the
 * progress bar for the content. SaveCommand collects the checked tokens and sends them to the
 * model; on success it stores them in Session.Settings and navigates back. Both calls answer
 * InvalidAuthToken or TimeOutOfSync by signing in again and repeating themselves, and they hold
 * RunningOperationCount during the sign-in.
 */
namespace Ixmezo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Windows;
    using CommandBinding;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;
    using RalroZa.Models;

    public class SettingsShuffleViewModel
        : ViewModelBase
    {
        /// <summary>
        /// Content stays collapsed until stations arrive; the progress-bar field keeps the enum's
        /// default value, Visible, until then.
        /// </summary>
        private Visibility shuffleContentVisibility = Visibility.Collapsed;

        private Visibility shuffleProgressBarVisibility;

        private ObservableCollection<ShuffleCategory> categories;

        private DelegateCommand saveCommand;

        public SettingsShuffleViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
            // Created before GetStations so that the load callback has a collection to add
            // categories into.
            this.Categories = new ObservableCollection<ShuffleCategory>();

            this.GetStations();
        }

        public ObservableCollection<ShuffleCategory> Categories
        {
            get
            {
                return this.categories;
            }

            set
            {
                this.categories = value;
                this.OnPropertyChanged("Categories");
            }
        }

        /// <summary>
        /// Neither visibility property has a setter; GetStations writes the fields directly and
        /// then raises the notifications itself.
        /// </summary>
        public Visibility ShuffleContentVisibility
        {
            get 
            { 
                return this.shuffleContentVisibility;
            }
        }
        
        public Visibility ShuffleProgressBarVisibility
        {
            get 
            { 
                return this.shuffleProgressBarVisibility;
            }
        }

        public DelegateCommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new DelegateCommand(this.SaveAction, this.SaveEnabled);
                }

                return this.saveCommand;
            }
        }
        
        /// <summary>
        /// Saving is always allowed; with nothing checked, an empty token collection is sent.
        /// </summary>
        public bool SaveEnabled(object ignored)
        {
            return true;
        }
        
        public void SaveAction(object notUsed)
        {
            // Tokens are gathered in category order and then in station order within each
            // category.
            Collection<string> checkedStations = new Collection<string>();

            foreach (ShuffleCategory category in this.Categories)
            {
                foreach (ShuffleStation station in category.Stations)
                {
                    if (station.IsChecked)
                    {
                        checkedStations.Add(station.Model.StationToken);
                    }
                }
            }

            this.SaveQuickMix(checkedStations);
        }

        private void SaveQuickMix(Collection<string> stations)
        {
            this.Model.UserSetQuickMix(
                stations,
                (exception, response) =>
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Success needs both no exception and the status "ok"; a response that
                            // has another status and no exception takes neither branch.
                            if (exception == null && response.Status == "ok")
                            {
                                // Stored as an array; GetStations reads this array to pre-check
                                // stations on the next load.
                                this.Session.Settings.ShuffleStations = stations == null ? null : stations.ToArray();
                                this.UiOperations.GoBack();
                            }
                            else if (exception != null)
                            {
                                // Only these two response codes lead to a new sign-in; every other
                                // exception goes to the shared error handling.
                                if (exception is ServerResponseException 
                                    && (((ServerResponseException)exception).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)exception).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    // Held across the sign-in and released in the retry delegate,
                                    // on the dispatcher, just before the save is issued again.
                                    ++this.RunningOperationCount;

                                    Action<bool> retryAction = null;

                                    if (retryAction == null)
                                    {
                                        // The success flag is not examined, so the save is retried
                                        // once sign-in calls back, whatever the outcome.
                                        retryAction = delegate(bool success)
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                --this.RunningOperationCount;
                                                this.SaveQuickMix(stations);
                                            });
                                        };
                                    }

                                    this.SignInUser(retryAction, null);
                                }
                                else
                                {
                                    this.PerformCommonErrorHandling(exception);
                                }
                            }
                        });
                    });
        }

        private void GetStations()
        {
            // Requests the station list, passing "dateCreated" and "desc" as the final arguments.
            this.Model.UserGetStationList(
                (ex, resp) =>
                    {
                        // A non-null response is treated as success; the exception is examined
                        // only when the response is null.
                        if (resp != null)
                        {
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    // Copies the saved tokens into a collection so each station
                                    // can be tested with Contains.
                                    Collection<string> shuffleStationsCollection = new Collection<string>();
                                    if (this.Session.Settings.ShuffleStations != null)
                                    {
                                        foreach (string id in this.Session.Settings.ShuffleStations)
                                        {
                                            shuffleStationsCollection.Add(id);
                                        }
                                    }
                  
                                    // Maps each category name to its category so that stations
                                    // sharing a first genre end up in one ShuffleCategory.
                                    var categoryDictionary = new Dictionary<string, ShuffleCategory>();

                                    foreach (var station in resp)
                                    {
                                        // QuickMix stations are skipped, so the shuffle station
                                        // itself is never offered as a choice.
                                        if (!station.IsQuickMix)
                                        {
                                            ShuffleCategory selectedCategory = null;
                                            // Only the first genre counts: Genre ["Rock","Pop"]
                                            // gives "Rock", while a null or empty Genre keeps the
                                            // misc name.
                                            string categoryName = Resources.AppResources.SettingsShuffleMiscGenre;

                                            var miscGenre = true;
                                            if (station.Genre != null)
                                            {
                                                foreach (var name in station.Genre)
                                                {
                                                    categoryName = name;
                                                    miscGenre = false;
                                                    break;
                                                }
                                            }

                                            if (categoryDictionary.ContainsKey(categoryName))
                                            {
                                                selectedCategory = categoryDictionary[categoryName];
                                            }
                                            else
                                            {
                                                selectedCategory = new ShuffleCategory(categoryName);
                                                categoryDictionary.Add(categoryName, selectedCategory);

                                                // The misc category is inserted at index 0 so it
                                                // appears first; other categories are appended in
                                                // the order they are first seen.
                                                if (miscGenre)
                                                {
                                                    this.Categories.Insert(0, selectedCategory);
                                                }
                                                else
                                                {
                                                    this.Categories.Add(selectedCategory);
                                                }
                                            }

                                            var shuffleStation = new ShuffleStation(station, selectedCategory);
                                            // With no saved selection every station starts
                                            // checked; e.g. saved [] checks all stations, while
                                            // saved ["a"] checks only the station whose token is
                                            // "a".
                                            if (shuffleStationsCollection == null
                                                || shuffleStationsCollection.Count == 0
                                                || shuffleStationsCollection.Contains(shuffleStation.Model.StationToken))
                                            {
                                                shuffleStation.IsChecked = true;
                                            }

                                            selectedCategory.Stations.Add(shuffleStation);
                                        }
                                    }

                                    // Fields are assigned directly and the three notifications
                                    // below make the view update.
                                    this.shuffleProgressBarVisibility = Visibility.Collapsed;
                                    this.shuffleContentVisibility = Visibility.Visible;

                                    this.OnPropertyChanged("Categories");
                                    this.OnPropertyChanged("ShuffleContentVisibility");
                                    this.OnPropertyChanged("ShuffleProgressBarVisibility");
                                });
                        }
                        else
                        {
                                // Same recovery as in SaveQuickMix: a new sign-in followed by a
                                // full reload for these two codes, and shared handling for
                                // anything else.
                                if (ex is ServerResponseException
                              && (((ServerResponseException)ex).Response.Code == ErrorCode.InvalidAuthToken || ((ServerResponseException)ex).Response.Code == ErrorCode.TimeOutOfSync))
                                {
                                    ++this.RunningOperationCount;

                                    Action<bool> retryAction = null;

                                    if (retryAction == null)
                                    {
                                        retryAction = delegate(bool success)
                                        {
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                --this.RunningOperationCount;
                                                this.GetStations();
                                            });
                                        };
                                    }

                                    this.SignInUser(retryAction, null);
                                }
                                else
                                {
                                    this.PerformCommonErrorHandling(ex);
                                }
                        }
                    },
                "dateCreated",
                "desc");
        }
    }
}
