// Stand-in for the phone's System.Windows.Controls.SelectionChangedEventHandler.
namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
