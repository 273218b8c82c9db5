// Stand-in for the phone's System.Windows.Controls.ScrollViewer: it keeps the offsets it was scrolled to.
namespace System.Windows.Controls
{
    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }

        public double VerticalOffset { get; private set; }

        public void ScrollToHorizontalOffset(double offset)
        {
            this.HorizontalOffset = offset;
        }

        public void ScrollToVerticalOffset(double offset)
        {
            this.VerticalOffset = offset;
        }
    }
}
