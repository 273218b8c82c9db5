// Stand-in for the phone's System.Windows.Controls.Primitives.ViewportChangedEventArgs.
namespace System.Windows.Controls.Primitives
{
    public class ViewportChangedEventArgs : EventArgs
    {
    }
}
