// Stand-in for the phone's System.Windows.Visibility.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed,
    }
}
