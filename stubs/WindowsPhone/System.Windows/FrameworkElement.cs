// Stand-in for the phone's System.Windows.FrameworkElement: it holds its properties; Loaded is raised by
// whoever shows it (the frame, for a page).
using System.Windows.Data;

namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            this.Height = double.NaN;
            this.Width = double.NaN;
        }

        public event RoutedEventHandler Loaded;

        public event SizeChangedEventHandler SizeChanged;

        public object DataContext { get; set; }

        public Thickness Margin { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public double ActualWidth
        {
            get { return double.IsNaN(this.Width) ? 0 : this.Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(this.Height) ? 0 : this.Height; }
        }

        public Style Style { get; set; }

        /// <summary>Bindings are not evaluated (nothing is shown).</summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }

        internal override Size MeasureCore(Size availableSize)
        {
            return this.MeasureOverride(availableSize);
        }

        /// <summary>Raises Loaded, as the phone does when the element enters the shown tree.</summary>
        internal void RaiseLoaded()
        {
            if (this.Loaded != null)
            {
                this.Loaded(this, new RoutedEventArgs());
            }
        }
    }
}
