// Stand-in for the phone's Microsoft.Phone.Controls.PanoramaItem.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PanoramaItem : ContentControl
    {
    }
}
