// Stand-in for the phone's System.Windows.Controls.Canvas.
namespace System.Windows.Controls
{
    public class Canvas : Panel
    {
    }
}
