// Stand-in for the phone's System.Windows.Controls.ItemsControl: it holds its items; no item is drawn.
using System.Collections;

namespace System.Windows.Controls
{
    public class ItemsControl : Control
    {
        public IEnumerable ItemsSource { get; set; }
    }
}
