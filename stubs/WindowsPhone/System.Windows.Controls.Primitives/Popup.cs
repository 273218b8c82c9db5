// Stand-in for the phone's System.Windows.Controls.Primitives.Popup: it holds its child and whether it is open.
namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        public UIElement Child { get; set; }

        public bool IsOpen { get; set; }
    }
}
