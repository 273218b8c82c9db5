// Stand-in for the phone's System.Windows.SizeChangedEventArgs.
namespace System.Windows
{
    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }
}
