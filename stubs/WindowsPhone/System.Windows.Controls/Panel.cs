// Stand-in for the phone's System.Windows.Controls.Panel: it holds its children.
namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection children = new UIElementCollection();

        public UIElementCollection Children
        {
            get { return this.children; }
        }
    }
}
