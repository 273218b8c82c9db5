// Stand-in for the phone's System.Windows.Controls.Image: it holds the picture it shows.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }
}
