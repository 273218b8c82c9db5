// Stand-in for the phone's System.Windows.Controls.ContentControl: it holds its content.
namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }
    }
}
