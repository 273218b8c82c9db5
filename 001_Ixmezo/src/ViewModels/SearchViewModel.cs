namespace Ixmezo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Ixmezo.CommandBinding;
    using Ixmezo.Helpers;
    using Ixmezo.Speech.Extensions;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;
    using RalroZa.Models;

    /// <summary>
    /// The VM for the search screen - Extends some bbehavior used for station selection.
    /// </summary>
    public class SearchViewModel : AutoCompleteViewModel
    {
        /// <summary>
        /// The scrollviewer that updates the search results view.
        /// </summary>
        private readonly ListBox displayedResultsContainer;

        /// <summary>
        /// The show results command.
        /// </summary>
        private DelegateCommand overriddenShowResultsCommandField;

        /// <summary>
        /// A value indicating an add music operation.
        /// </summary>
        private bool isAddingField;

        /// <summary>
        /// A value indicating whether we're busy navigating to a match.
        /// </summary>
        private bool navigateToMatch;

        /// <summary>
        /// A value indicating whether we're busy navigating to the first result.
        /// </summary>
        private bool navigateToFirstResult;

        /// <summary>
        /// The search performed last search.
        /// </summary>
        private string lastSearch = null;

        /// <summary>
        /// The search command.
        /// </summary>
        private ICommand searchCommandField;

        /// <summary>
        /// The search results field.
        /// </summary>
        private List<DisplayedSearchResult> searchResultsField;

        /// <summary>
        /// A value indicating whether it's in an error state. Any error condition 
        /// will be '??'-ed
        /// </summary>
        private bool isError = false;

        /// <summary>
        /// A value indicating whether searchterm changed under search.
        /// </summary>
        private bool searchTermChangedWhilstSearching = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchViewModel"/> class.
        /// </summary>
        /// <param name="uiOperations">
        /// The ui operations.
        /// </param>
        /// <param name="session">
        /// The session to use.
        /// </param>
        /// <param name="model">
        /// The model to use.
        /// </param>
        /// <param name="resultsContainer">
        /// The scrollviewer that needs reset when new results arrive.
        /// </param>
        /// <param name="searchText">
        /// The original search text.
        /// </param>
        /// <param name="navigateToMatch">
        /// The view should directly go to the stations whose name matches exactly the search text.
        /// </param>
        /// <param name="navigateToFirstResult">
        /// The view should directly go to the stations whose name best matches the search text.
        /// </param>
        public SearchViewModel(
            IUiOperations uiOperations, 
            ISessionManager session, 
            IIxmezoModel model,
            ListBox resultsContainer,
            string searchText = null,
            bool navigateToMatch = false,
            bool navigateToFirstResult = false)
            : base(uiOperations, session, model, true)
        {
            // The container is kept so new results can scroll back to the top.
            this.displayedResultsContainer = resultsContainer;
            this.navigateToMatch = navigateToMatch;
            this.navigateToFirstResult = navigateToFirstResult;

            // The base is told to preserve history so it does not reset the text; the shared
            // autocomplete list is still emptied here, in place.
            if (this.SearchResults != null)
            {
                this.SearchResults.Clear();
            }

            if (searchText != null)
            {
                // Setting the text also schedules the base autocomplete lookup. The music search
                // is then started separately.
                this.SearchText = searchText;
                this.UpdateMusicSearchResults();
            }
        }

        /// <summary>
        /// Gets or sets the station token.
        /// </summary>
        /// <value>
        /// The station token.
        /// </value>
        public string StationToken { get; set; }

        /// <summary>
        /// Gets the show results command.
        /// </summary>
        /// <value>
        /// The show results command.
        /// </value>
        public override ICommand ShowResultsCommand
        {
            get
            {
                // Overrides the base command: instead of opening a new search page, it searches
                // again on this page.
                return this.overriddenShowResultsCommandField ?? (this.overriddenShowResultsCommandField =
                    new DelegateCommand(o =>
                    {
                        if (!string.IsNullOrWhiteSpace(this.SearchText))
                        {
                            this.HideSip();
                            this.UpdateMusicSearchResults();
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets the search command.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return this.searchCommandField ?? (this.searchCommandField =
                    new DelegateCommand(param =>
                    {
                        this.HideSip();
                    }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [adding music to existing station].
        /// </summary>
        public bool IsAdding
        {
            get
            {
                return this.isAddingField;
            }

            set
            {
                this.isAddingField = value;
                this.OnPropertyChanged("IsAdding");
            }
        }

        /// <summary>
        /// Gets or sets the music search results.
        /// </summary>
        public List<DisplayedSearchResult> MusicSearchResults
        {
            get
            {
                return this.searchResultsField;
            }

            set
            {
                this.searchResultsField = value;
                this.OnPropertyChanged("MusicSearchResults");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsError.
        /// </summary>
        public bool IsError
        {
            get
            {
                return this.isError;
            }

            private set
            {
                this.SetProperty(ref this.isError, value, "IsError");
            }
        }

        /// <summary>
        /// A back-door into this results search for derivative classes.
        /// </summary>
        /// <param name="resultsCount">
        /// The results count.
        /// </param>
        protected virtual void EvaluateResultsBeforeDisplaying(int resultsCount)
        {
            // A back-door.
        }

        /// <summary>
        /// Invokes the search API.
        /// </summary>
        protected void UpdateMusicSearchResults()
        {
            // The same text is not searched twice unless the last search failed or its reply
            // arrived for text that had since changed.
            if (this.lastSearch == this.SearchText && !this.IsError && !this.searchTermChangedWhilstSearching)
            {
                return;
            }

            // Recorded before the timer fires, so entering the same text again during the wait
            // does not queue a second search.
            this.lastSearch = this.SearchText; // Prevent searching for the same thing twice.
            this.searchTermChangedWhilstSearching = false;
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                this.ClearSearchResults();
                return;
            }

            var enteredText = this.SearchText;
            // Same debounce as autocomplete: only the timer whose captured text still matches on
            // firing sends the request.
            var pauseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(this.TimeSpanBetweenSearchRequests) };
            pauseTimer.Tick += (o, a) =>
            {
                pauseTimer.Stop();
                if (enteredText == this.SearchText)
                {
                    this.RunningOperationCount++;
                    this.IsError = false;
                    // Old results and the error flag are cleared before the request, so the list
                    // is empty while it runs.
                    this.ClearSearchResults();
                    App.Model.MusicSearch(this.SearchText, this.SearchCallback);
                }
            };
            pauseTimer.Start();
        }

        private void ClearSearchResults()
        {
            List<DisplayedSearchResult> empty = new List<DisplayedSearchResult>(0);
            // The hook gets 0 so that derived flags agree with the empty list.
            this.EvaluateResultsBeforeDisplaying(empty.Count);
            this.MusicSearchResults = empty; // avoids 'Ok, no results found' flash.
        }

        /// <summary>
        /// Scrolls results scrollviewer to the top.
        /// </summary>
        private void ResetScrollviewerOfDisplayedResults()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var scrollviewer = VisualTreeHelperEx.FindVisualChild<ScrollViewer>(this.displayedResultsContainer);
                if (scrollviewer != null)
                {
                    scrollviewer.ScrollToVerticalOffset(0);
                }
            });
        }

        /// <summary>
        /// Handles a callback when a search operation completes.
        /// </summary>
        /// <param name="exception">
        ///   An exception.
        /// </param>
        /// <param name="response">
        ///   The search response.
        /// </param>
        /// <param name="searchTerm">
        /// The term that was searched for.
        /// </param>
        private void SearchCallback(Exception exception, MusicSearchResponse response, string searchTerm)
        {
            this.RunningOperationCount--;
            if (exception == null && response.Status == "ok" && response.Result != null)
            {
                // A reply for text the user has already changed, or for text that is now blank, is
                // dropped. The flag lets the next UpdateMusicSearchResults run even when the text
                // equals lastSearch.
                if (string.IsNullOrWhiteSpace(this.SearchText) || searchTerm != this.SearchText)
                {
                    this.searchTermChangedWhilstSearching = true;
                    return; // We've left or the user has query'ed different stuff in before our search ended.
                }

                var sortedResults = response.Result.ToDisplayedSearchResults();
                var bestResults = new List<DisplayedSearchResult>(sortedResults.Count);

                // Back-door for derivative classes to perform filtering.
                this.EvaluateResultsBeforeDisplaying(sortedResults.Count);
                bestResults.AddRange(
                    sortedResults.Select(sortedResult => new DisplayedSearchResult(this, this.StationToken, sortedResult, false)));

                // Copied before the placeholder is added, so the first-result jump can never pick
                // the placeholder.
                var copyresult = bestResults.ToList();

                if (bestResults.Count < 1)
                {
                    bestResults.Add(new DisplayedSearchResult(this, null, new SearchResult(), true));
                }

                DisplayedSearchResult winner = null;
                // Auto-play only happens for exactly one artist whose name equals the title-cased
                // search text, so "the cure" must match "The Cure". Two equal names count as
                // ambiguous, and nothing is played.
                if (this.navigateToMatch)
                {
                    for (int i = 0; i < bestResults.Count; i++)
                    {
                        if (bestResults[i].Type == "Artist" && bestResults[i].Name == StringExtensions.ToTitleCase(this.SearchText))
                        {
                            if (winner == null)
                            {
                                winner = bestResults[i];
                            }
                            else
                            {
                                winner = null;
                                break; // there are at least 2 with the same name
                            }
                        }
                    }

                    if (winner != null)
                    {
                        winner.PlayDisplayedStationAction();
                    }
                }

                // Falls back to the first real result only when no unique exact match was played.
                if (winner == null && this.navigateToFirstResult)
                {
                    if (copyresult.Count != 0)
                    {
                        copyresult.First().PlayDisplayedStationAction();
                    }
                }

                this.ResetScrollviewerOfDisplayedResults();
                this.MusicSearchResults = bestResults;
                return;
            }
            else if (exception is ServerResponseException)
            {
                if ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync) 
                {
                    // The count stays raised until the retry is dispatched. The retried search
                    // adds its own count and ends in this callback again, which lowers it.
                    this.RunningOperationCount++;
                    this.SignInUser(success => Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.RunningOperationCount--;
                        this.RunningOperationCount++;
                        App.Model.MusicSearch(this.SearchText, this.SearchCallback);
                    }));
                    return;
                }
            }

            // Reached for exceptions, a non-"ok" status, a null result, or server errors other
            // than the sign-in codes.
            this.IsError = true;
            this.PerformCommonErrorHandling(exception);
        }
    }
}
