// Stand-in for the phone's System.Windows.MessageBoxButton.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK,
        OKCancel,
    }
}
