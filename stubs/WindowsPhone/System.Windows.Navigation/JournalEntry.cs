// Stand-in for the phone's System.Windows.Navigation.JournalEntry: a page in the back stack, kept alive as
// the phone keeps it, with the URI it was shown from.
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            this.Source = source;
            this.Page = page;
        }

        public Uri Source { get; private set; }

        internal Page Page { get; private set; }
    }
}
