// Stand-in for the phone's System.Windows.Controls.UIElementCollection.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
    }
}
