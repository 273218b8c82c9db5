// Stand-in for the phone's Microsoft.Phone.Controls.Panorama.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Panorama : ItemsControl
    {
    }
}
