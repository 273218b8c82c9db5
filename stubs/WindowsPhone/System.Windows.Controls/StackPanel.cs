// Stand-in for the phone's System.Windows.Controls.StackPanel.
namespace System.Windows.Controls
{
    public class StackPanel : Panel
    {
    }
}
