// Stand-in for the phone's System.Windows.UIElement. Nothing is drawn, so layout has nothing to do: an
// element measures at no size.
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public event KeyEventHandler KeyUp;

        public Visibility Visibility { get; set; }

        public CacheMode CacheMode { get; set; }

        public Size DesiredSize { get; private set; }

        public void Measure(Size availableSize)
        {
            this.DesiredSize = this.MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
        }

        public void UpdateLayout()
        {
        }

        public void InvalidateMeasure()
        {
        }

        public void InvalidateArrange()
        {
        }

        /// <summary>Nothing is laid out, so every element sits at the other's origin.</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return new GeneralTransform();
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }
    }
}
