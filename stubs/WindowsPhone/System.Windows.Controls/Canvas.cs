// Stand-in for the phone's System.Windows.Controls.Canvas: it keeps each child's position.
namespace System.Windows.Controls
{
    public class Canvas : Panel
    {
        private static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        private static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));

        public static double GetLeft(UIElement element)
        {
            return (double)element.GetValue(LeftProperty);
        }

        public static void SetLeft(UIElement element, double length)
        {
            element.SetValue(LeftProperty, length);
        }

        public static double GetTop(UIElement element)
        {
            return (double)element.GetValue(TopProperty);
        }

        public static void SetTop(UIElement element, double length)
        {
            element.SetValue(TopProperty, length);
        }
    }
}
