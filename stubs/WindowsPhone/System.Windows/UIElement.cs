// Stand-in for the phone's System.Windows.UIElement. Nothing is drawn, so layout has nothing to do.
namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public void Measure(Size availableSize)
        {
        }

        public void Arrange(Rect finalRect)
        {
        }
    }
}
