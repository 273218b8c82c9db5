// Stand-in for the phone's System.Windows.Navigation.NavigationMode.
namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset,
    }
}
