// Stand-in for the phone's System.Windows.Controls.Primitives.ManipulationLockMode, with the members as the
// code names them.
namespace System.Windows.Controls.Primitives
{
    public enum ManipulationLockMode
    {
        HorizontalOnly,
        VerticalOnly,
    }
}
