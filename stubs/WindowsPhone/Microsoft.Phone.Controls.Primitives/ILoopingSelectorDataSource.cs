// Stand-in for the phone toolkit's Microsoft.Phone.Controls.Primitives.ILoopingSelectorDataSource: the
// selector shows the source's selected item and sets the one the user picks.
using System;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        object SelectedItem { get; set; }
    }
}
