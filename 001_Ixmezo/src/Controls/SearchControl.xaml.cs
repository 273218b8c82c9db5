using System.Windows.Controls;

namespace Ixmezo.Controls
{
    /// <summary>
    /// Search box with its autocomplete results; its DataContext is the page's AutoCompleteViewModel.
    /// </summary>
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// The control of the page shown last, whose results list view models scroll.
        /// </summary>
        private static SearchControl current;

        public SearchControl()
        {
            InitializeComponent();
            current = this;
        }

        /// <summary>
        /// The results list of the current search control.
        /// </summary>
        public static ScrollViewer AutoCompleteContainer()
        {
            return current.ResultsScroller;
        }

        /// <summary>
        /// Empties the search box; through its binding the view model's SearchText follows.
        /// </summary>
        public void ClearSearchText()
        {
            this.SearchTextBox.Text = string.Empty;
        }
    }
}
