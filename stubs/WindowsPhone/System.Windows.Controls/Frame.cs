// Stand-in for the phone's System.Windows.Controls.Frame: its content is the page shown.
namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
    }
}
