// Stand-in for the phone's System.Windows.Controls.Primitives.ManipulationState.
namespace System.Windows.Controls.Primitives
{
    public enum ManipulationState
    {
        Idle,
    }
}
