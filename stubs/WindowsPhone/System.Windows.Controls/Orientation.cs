// Stand-in for the phone's System.Windows.Controls.Orientation.
namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal,
    }
}
