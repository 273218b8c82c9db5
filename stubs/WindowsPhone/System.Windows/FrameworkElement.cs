// Stand-in for the phone's System.Windows.FrameworkElement: it holds its properties.
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            this.Height = double.NaN;
        }

        public object DataContext { get; set; }

        public Thickness Margin { get; set; }

        public double Height { get; set; }
    }
}
