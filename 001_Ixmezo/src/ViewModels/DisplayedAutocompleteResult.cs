/*
 * Wraps one search result for display in an autocomplete list and turns a tap on it into a server
 * call. The constructor copies the result's fields into properties that raise change
 * notifications, while SearchText is read live from the parent view model. The single command
 * chooses its action by parent type. Under an AddVarietyViewModel it adds the music token to that
 * view model's station; otherwise it creates a new station from the token and navigates to it. On
 * an InvalidAuthToken or TimeOutOfSync server error, both paths sign the user in again and retry
 * themselves; every other failure goes to the parent's common error handling.
 */
namespace Ixmezo.ViewModels
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;

    using Ixmezo.CommandBinding;
    using Ixmezo.Resources;
    using Ixmezo.Views;

    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Models;

    #endregion

    public class DisplayedAutocompleteResult : CanNotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The owning view model supplies the model, UI operations, sign-in, error handling and the
        /// running-operation counter that both actions adjust. SearchText allows it to be null, but
        /// both actions dereference it, so the command needs a non-null parent.
        /// </summary>
        private readonly AutoCompleteViewModel parent;

        private string artUrlField;

        private ICommand playDisplayedStationCommandField;

        private string musicTokenField;

        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "1", 
            Justification =
                "Assume that strings will never be null because they're initialized in a constructor with base values.")
        ]
        private string nameField;

        private string typeField;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// emptyResultSetPlaceholder marks the item shown when a query has no matches. searchResult
        /// is dereferenced here, so it must not be null even for that placeholder.
        /// </summary>
        public DisplayedAutocompleteResult(
            AutoCompleteViewModel parent, SearchResult searchResult, bool emptyResultSetPlaceholder = false)
        {
            this.parent = parent;
            IsNoResultsIndicator = emptyResultSetPlaceholder;

            ArtUrl = searchResult.ArtUrl;
            MusicToken = searchResult.MusicToken;
            Name = searchResult.Name;
            Type = searchResult.Type;
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// There is no backing field and no change notification of its own. Each read returns the
        /// parent's current text, or null when there is no parent.
        /// </summary>
        public string SearchText
        {
            get
            {
                return parent != null ? parent.SearchText : null;
            }
        }

        /// <summary>
        ///   Gets or sets an address to the art for this result.
        /// </summary>
        public string ArtUrl
        {
            get
            {
                return artUrlField;
            }

            set
            {
                artUrlField = value;
                OnPropertyChanged("ArtUrl");
            }
        }

        /// <summary>
        ///   Encoded token used when creating Now Playing Stations.
        /// </summary>
        public string MusicToken
        {
            get
            {
                return musicTokenField;
            }

            set
            {
                musicTokenField = value;
                OnPropertyChanged("MusicToken");
            }
        }

        /// <summary>
        ///   Gets or sets the primary display value for this auto-complete result. For songs, will be the song name.
        /// </summary>
        public string Name
        {
            get
            {
                return nameField;
            }

            set
            {
                nameField = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether this is a placeholder item used to indicate to the user that
        ///   the result set is empty for the query entered.
        /// </summary>
        public bool IsNoResultsIndicator { get; set; }

        /// <summary>
        ///   Gets a command that plays the station identified by the MusicToken.
        /// </summary>
        public ICommand PlayDisplayedStationCommand
        {
            // The command is created on first read and cached, so every binding gets the same
            // instance.
            get
            {
                return playDisplayedStationCommandField
                       ?? (playDisplayedStationCommandField = new DelegateCommand(o =>
                       {
                           // A tap in the add-variety screen adds music to that screen's existing
                           // station instead of creating a new one.
                           if (parent is AddVarietyViewModel)
                           {
                               AddVarietyAction();
                               return;
                           }

                           PlayDisplayedStationAction();
                       })
                              );
            }
        }

        /// <summary>
        ///   Gets or sets the Autocomplete search grouping category.
        /// </summary>
        public string Type
        {
            get
            {
                return typeField;
            }

            set
            {
                typeField = value;
                OnPropertyChanged("Type");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The counter is incremented before the request and decremented first thing in the
        /// dispatcher callback, so the count stays balanced across success, retry and error.
        /// </summary>
        private void PlayDisplayedStationAction()
        {
            // Create a new station and navigate to the playback screen.
            parent.RunningOperationCount++;
            // The callback is marshalled through the dispatcher before it touches view-model state
            // or navigation.
            parent.Model.StationCreateStationUsingMusicToken(
                MusicToken, 
                (ex, station) =>
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        parent.RunningOperationCount--;

                        if (ex == null && station != null)
                        {
                            // When the shared all-stations view model exists, the new station's
                            // token is passed to its Load before navigating.
                            if (App.AllStationsVm != null)
                            {
                                App.AllStationsVm.Load(station.StationToken);
                            }

                            // navigate to the new station
                            parent.UiOperations.NavigateTo(NowPlaying.Path(station.StationToken, station.Name, station.ArtUrl));
                            return;
                        }

                        // Only these two server codes lead to a retry. A null ex with a null
                        // station falls through to common error handling.
                        if (ex is ServerResponseException
                            && ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken
                                || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync))
                        {
                            // Authenticate the user and try again.
                            parent.RunningOperationCount++;
                            // A second increment covers the sign-in, and its decrement runs before
                            // the recursive call makes its own increment. The success flag is
                            // ignored, so the retry runs either way, and each further auth failure
                            // repeats this cycle.
                            parent.SignInUser(
                                success =>
                                Deployment.Current.Dispatcher.BeginInvoke(
                                    () =>
                                        {
                                            parent.RunningOperationCount--;
                                            PlayDisplayedStationAction();
                                        }));
                            return;
                        }

                        // Otherwise, let user know something unexpected happened.
                        parent.PerformCommonErrorHandling(ex);
                    })
                );
        }

        private void AddVarietyAction()
        {
            var vm = parent as AddVarietyViewModel;

            // For any other parent type the method does nothing, not even setting IsAdding.
            if (vm == null)
            {
                return;
            }

            // IsAdding is set before the request and cleared at the end of the callback on every
            // outcome. On the retry path it is cleared right after sign-in starts, and the
            // recursive call sets it again.
            vm.IsAdding = true;

            parent.Model.StationAddMusic(
                vm.StationToken,
                MusicToken,
                (exception, response) =>
                    {
                        // A response for which IsNullEquivalent returns true is handled like a
                        // null one. Only an "ok" status shows the confirmation; any other status
                        // shows nothing.
                        if (response != null && !response.IsNullEquivalent())
                        {
                            if (response.Status == "ok")
                            {
                                // Only the message display goes through the dispatcher. The rest
                                // of this callback runs on whatever thread the model calls back
                                // on.
                                Deployment.Current.Dispatcher.BeginInvoke(
                                    () => { parent.UiOperations.ShowMessage(AppResources.AddVariety_VarietyAdded); });
                            }
                        }
                        else
                        {
                            if (exception is ServerResponseException 
                                && ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken 
                                    || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync))
                            {
                                // Authenticate the user and try again.
                                parent.RunningOperationCount++;
                                parent.SignInUser(
                                    success =>
                                    Deployment.Current.Dispatcher.BeginInvoke(
                                        () =>
                                            {
                                                parent.RunningOperationCount--;
                                                AddVarietyAction();
                                            }));
                            }
                            else
                            {
                                parent.PerformCommonErrorHandling(exception);
                            }
                        }

                        // This matches vm above, because the guard already returned for every
                        // other parent type.
                        var addVarietyVm = parent as AddVarietyViewModel;
                        if (addVarietyVm != null)
                        {
                            addVarietyVm.IsAdding = false;
                        }
                    });
        }

        #endregion
    }
}
