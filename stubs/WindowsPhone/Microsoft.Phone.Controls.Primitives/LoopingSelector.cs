// Stand-in for the phone toolkit's Microsoft.Phone.Controls.Primitives.LoopingSelector.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls.Primitives
{
    public class LoopingSelector : Control
    {
        public bool IsExpanded { get; set; }
    }
}
