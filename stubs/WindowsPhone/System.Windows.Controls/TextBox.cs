// Stand-in for the phone's System.Windows.Controls.TextBox: it holds the text typed into it.
namespace System.Windows.Controls
{
    public class TextBox : Control
    {
        public string Text { get; set; }
    }
}
