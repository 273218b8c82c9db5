namespace Ixmezo.ViewModels
{
    using System.Windows.Controls;
    using RalroZa;
    using RalroZa.Helpers;

    /// <summary>
    /// The add player variation screen view model. It allows the user to 
    /// add a one-off variety to the currently playing station.
    /// </summary>
    public class AddVarietyViewModel : SearchViewModel
    {
        /// <summary>
        /// A value indicating which station title should be used to fill in the UI.
        /// </summary>
        private string stationNameField;

        /// <summary>
        /// A value indicating that its time to tell the user that his search term did not produce any results.
        /// </summary>
        private bool hasNoResultsToShowField;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddVarietyViewModel"/> class.
        /// </summary>
        /// <param name="uiOperations">The view operations.</param>
        /// <param name="session">The current session.</param>
        /// <param name="model">The ixmezo model.</param>
        /// <param name="resultsContainer">The search results container.</param>
        public AddVarietyViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, ListBox resultsContainer)
            : base(uiOperations, session, model, resultsContainer)
        {
            // Starts true, so the no-results state shows until a search returns something.
            this.HasNoResultsToShow = true;
        }

        /// <summary>
        /// Gets or sets a value indicating which station title should be used to fill in the UI.
        /// </summary>
        /// <value>
        /// The station title.
        /// </value>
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
        /// Gets or sets a value indicating whether [displays has no results to show].
        /// </summary>
        /// <value>
        /// <c>false</c> if the hub's section title should display 
        /// empty results; actual station count, otherwise.
        /// </value>
        public bool HasNoResultsToShow
        {
            get
            {
                return this.hasNoResultsToShowField;
            }

            set
            {
                this.hasNoResultsToShowField = value;
                this.OnPropertyChanged("HasNoResultsToShow");
            }
        }

        /// <summary>
        /// Evaluates the displayed search results.
        /// </summary>
        /// <param name="resultsCount">The service returned result count.</param>
        protected override void EvaluateResultsBeforeDisplaying(int resultsCount)
        {
            // Called with 0 when results are cleared and with the service's count when a reply
            // arrives; the placeholder row is never counted.
            this.HasNoResultsToShow = resultsCount == 0;
        }
    }
}
