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
    using Ixmezo.Controls;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;
    using RalroZa.Models;

    /// <summary>
    /// The VM for the search auto complete screen - Extends some bbehavior used for station selection.
    /// </summary>
    public class AutoCompleteViewModel : ModelWhichHostsDisplayedStations
    {
        /// <summary>
        /// Time to wait between results while user types.
        /// </summary>
        private const int TimeBetweenSearchRequests = 500;

        /// <summary>
        /// The show results command.
        /// </summary>
        private DelegateCommand showResultsCommandField;

        /// <summary>
        /// The user typed search text.
        /// </summary>
        private string searchText = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompleteViewModel"/> class.
        /// </summary>
        /// <param name="uiOperations">
        /// The ui operations.
        /// </param>
        /// <param name="session">
        /// The session manager.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="preserveSearchHistory">
        /// A value indicating whether to make sure that search has a clean slate of
        /// search text and autocomplete results.
        /// </param>
        public AutoCompleteViewModel(
            IUiOperations uiOperations, 
            ISessionManager session, 
            IIxmezoModel model, 
            bool preserveSearchHistory = false)
            : base(uiOperations, session, model)
        {
            // When history is preserved, the app-wide list in App.AutocompleteResults is left as
            // it is so a returning screen still shows the earlier suggestions.
            if (!preserveSearchHistory)
            {
                // Setting blank text runs UpdateSearchResults, which swaps in a new empty list;
                // the Clear below then acts on that new list.
                this.SearchText = string.Empty;
                this.SearchResults.Clear();
            }
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>
        /// The search text.
        /// </value>
        public string SearchText
        {
            get
            {
                return this.searchText;
            }

            set
            {
                // A request is only scheduled when the text really changes; assigning the same
                // text again does nothing.
                if (this.SetProperty(ref this.searchText, value, "SearchText"))
                {
                    this.UpdateSearchResults();
                }
            }
        }

        /// <summary>
        /// Gets the show results command.
        /// </summary>
        /// <value>
        /// The show results command.
        /// </value>
        public virtual ICommand ShowResultsCommand
        {
            get
            {
                // The command is built once on first access and then reused.
                return this.showResultsCommandField ?? (this.showResultsCommandField =
                    new DelegateCommand(o =>
                    {
                        if (!string.IsNullOrWhiteSpace(this.SearchText))
                        {
                            this.HideSip();
                            // Only non-blank text leaves this screen; blank or whitespace-only
                            // text is ignored.
                            this.UiOperations.NavigateTo(Views.Search.Path(this.SearchText));
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets or sets the search results.
        /// </summary>
        /// <value>
        /// The search results.
        /// </value>
        public List<DisplayedAutocompleteResult> SearchResults
        {
            get
            {
                // The results live in a static on App, so every view model instance reads and
                // writes the same list.
                return App.AutocompleteResults;
            }

            set
            {
                App.AutocompleteResults = value;
                this.OnPropertyChanged("SearchResults");
                // TopSearchResults is derived from this list, so its change must be raised as
                // well.
                this.NotifyPropertyChanged(() => this.TopSearchResults);
            }
        }

        /// <summary>
        /// Gets the match count of the displayed search results.
        /// </summary>
        /// <value>
        /// The match count of the displayed search results.
        /// </value>
        public List<DisplayedAutocompleteResult> TopSearchResults
        {
            get
            {
                // Shows at most 10 suggestions; a null list gives an empty one instead of failing
                // the binding.
                return this.SearchResults == null ? new List<DisplayedAutocompleteResult>(0) :
                    this.SearchResults.Take(10).ToList();
            }
        }

        /// <summary>
        /// Gets the time span between search requests.
        /// </summary>
        /// <value>
        /// The time span between search requests.
        /// </value>
        protected int TimeSpanBetweenSearchRequests
        {
            get
            {
                return TimeBetweenSearchRequests;
            }
        }

        /// <summary>
        /// Gets the search results.
        /// </summary>
        private void UpdateSearchResults()
        {
            // Blank text empties the suggestions at once, with no timer and no request.
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                this.SearchResults = new List<DisplayedAutocompleteResult>(0);
                
                return;
            }

            // Each keystroke starts its own timer holding the text as it was then. Only a timer
            // whose text still matches when it fires sends a request. Typing "a" then "ab" within
            // 500 ms makes the "a" timer skip, and only "ab" is sent.
            var searchTerm = this.SearchText;
            var pauseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(this.TimeSpanBetweenSearchRequests) };
            pauseTimer.Tick += (o, a) =>
            {
                try
                {
                    // Stopped first so the timer fires only once.
                    pauseTimer.Stop();
                    if (searchTerm == this.SearchText)
                    {
                        // Raised before the call; the request ends in either AutocompleteCallback
                        // or AutocompleteCallbackWhenSuppressed, and each lowers the count again.
                        this.RunningOperationCount++;
                        App.Model.AutoComplete(SessionHelper.PartnerUrls.AutoComplete, this.SearchText, this.AutocompleteCallback, this.AutocompleteCallbackWhenSuppressed);
                    }
                }
                catch (Exception)
                {
                    // The ui operations are disposed because phone shutdown.
                }
            };
            pauseTimer.Start();
        }

        /// <summary>
        /// Handles a callback when an autocomplete operation completes.
        /// </summary>
        /// <param name="exception">
        ///   An exception.
        /// </param>
        /// <param name="response">
        ///   The autocomplete response.
        /// </param>
        private void AutocompleteCallback(Exception exception, string[] response)
        {
            this.RunningOperationCount--;

            if (exception == null)
            {
                List<DisplayedAutocompleteResult> matches = new List<DisplayedAutocompleteResult>();
                // The first element echoes the term the reply is for. A reply for older text is
                // not shown; a new lookup for the current text is queued instead.
                if (response[0] != this.SearchText)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(new Action(this.UpdateSearchResults));
                    return;
                }

                // The remaining lines are tab-separated: token, name, and for songs a third field.
                // Lines with fewer than two fields are skipped.
                foreach (string line in response.Skip(1))
                {
                    var fields = line.Split(new char[] { '\t' });
                    if (fields.Length >= 2)
                    {
                        string token = fields[0];
                        string name = fields[1];
                        string prefix = fields[0].Substring(0, 1);
                        string display = string.Empty;

                        // The first character of the token picks the label; an unknown prefix
                        // still adds the row, with an empty label.
                        switch (prefix)
                        {
                            case "R":
                            case "C":
                                display = "Artist";
                                break;
                            case "S":
                                // For songs the third field is the title and the second is shown
                                // as "by ...". With only two fields the song keeps the second
                                // field as its name and gets no label.
                                if (fields.Length > 2)
                                {
                                    name = fields[2];
                                    display = "by " + fields[1];
                                }

                                break;
                            case "G":
                                display = "(Genre Station)";
                                break;
                        }

                        matches.Add(new DisplayedAutocompleteResult(this,
                            new SearchResult
                            {
                                MusicToken = token, Name = name, Type = display
                            }, false));
                    }
                }

                // A single placeholder flagged true stands in for "no matches", so a successful
                // reply never leaves the list empty.
                if (matches.Count < 1)
                {
                    matches.Add(new DisplayedAutocompleteResult(this, new SearchResult (), true));
                }

                this.SearchResults = matches;
                // Scrolled back to the top so the new list is not shown at the old offset.
                this.ResetResultsScrollviewer();
            }
            else if (exception is ServerResponseException)
            {
                if ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync) 
                {
                    // Codes 1001 and 13 mean the session is not authorised. The user is signed in
                    // again and the current text is requested again. Other server errors and
                    // non-server errors show nothing here. The resent request is counted like the first.
                    this.SignInUser(success =>
                    {
                        this.RunningOperationCount++;
                        App.Model.AutoComplete(SessionHelper.PartnerUrls.AutoComplete, this.SearchText, this.AutocompleteCallback, this.AutocompleteCallbackWhenSuppressed);
                    });
                }
            }            
        }

        /// <summary>
        /// Called when an autocomplete call is suppressed.
        /// </summary>
        private void AutocompleteCallbackWhenSuppressed()
        {
            // Keeps RunningOperationCount balanced when the model drops a request without calling
            // the normal callback.
            this.RunningOperationCount--; 
        }

        /// <summary>
        /// Scrolls results scrollviewer to the top.
        /// </summary>
        private void ResetResultsScrollviewer()
        {
            // Runs later on the UI thread, by which time navigation may have removed the control;
            // that case is caught below.
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        SearchControl.AutoCompleteContainer().ScrollToVerticalOffset(0);
                    }
                    catch (NullReferenceException)
                    {
                        // This control is removed de to navigation, but still the callback fires
                    }
                }));
        }
    }
}
