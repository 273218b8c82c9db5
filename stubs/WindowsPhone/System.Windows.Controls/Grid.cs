// Stand-in for the phone's System.Windows.Controls.Grid.
namespace System.Windows.Controls
{
    public class Grid : Panel
    {
    }
}
