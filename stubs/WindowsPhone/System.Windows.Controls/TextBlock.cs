// Stand-in for the phone's System.Windows.Controls.TextBlock: it holds the text it shows.
namespace System.Windows.Controls
{
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }
}
