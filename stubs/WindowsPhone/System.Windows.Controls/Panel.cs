// Stand-in for the phone's System.Windows.Controls.Panel.
namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
    }
}
