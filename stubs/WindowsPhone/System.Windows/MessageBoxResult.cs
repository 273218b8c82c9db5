// Stand-in for the phone's System.Windows.MessageBoxResult.
namespace System.Windows
{
    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
    }
}
