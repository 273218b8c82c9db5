// Stand-in for the phone's System.Windows.Input.Key.
namespace System.Windows.Input
{
    public enum Key
    {
        None,
        Enter,
    }
}
