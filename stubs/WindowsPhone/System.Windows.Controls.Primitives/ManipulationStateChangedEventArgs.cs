// Stand-in for the phone's System.Windows.Controls.Primitives.ManipulationStateChangedEventArgs.
namespace System.Windows.Controls.Primitives
{
    public class ManipulationStateChangedEventArgs : EventArgs
    {
    }
}
