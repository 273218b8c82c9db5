// Stand-in for the phone's System.Windows.RoutedEventArgs.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }
}
