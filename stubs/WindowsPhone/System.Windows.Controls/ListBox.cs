// Stand-in for the phone's System.Windows.Controls.ListBox.
namespace System.Windows.Controls
{
    public class ListBox : ItemsControl
    {
    }
}
