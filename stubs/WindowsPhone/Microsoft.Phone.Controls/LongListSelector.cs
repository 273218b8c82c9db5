// Stand-in for the phone's Microsoft.Phone.Controls.LongListSelector.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class LongListSelector : Control
    {
    }
}
