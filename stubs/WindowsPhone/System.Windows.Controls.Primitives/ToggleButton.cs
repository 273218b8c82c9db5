// Stand-in for the phone's System.Windows.Controls.Primitives.ToggleButton: it holds its checked state.
namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ContentControl
    {
        public bool? IsChecked { get; set; }
    }
}
