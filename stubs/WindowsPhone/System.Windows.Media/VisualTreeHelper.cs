// Stand-in for the phone's System.Windows.Media.VisualTreeHelper: the tree is the elements the parts hold
// (a panel's children, a content control's content); templates and items make none.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return Children(reference).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return Children(reference)[childIndex];
        }

        /// <summary>Nothing is laid out, so no element covers any point.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return Enumerable.Empty<UIElement>();
        }

        private static IList<DependencyObject> Children(DependencyObject reference)
        {
            var panel = reference as Panel;
            if (panel != null)
            {
                return panel.Children.Cast<DependencyObject>().ToList();
            }

            var content = reference is ContentControl ? ((ContentControl)reference).Content as UIElement
                : reference is UserControl ? ((UserControl)reference).Content : null;
            return content != null ? new List<DependencyObject> { content } : new List<DependencyObject>();
        }
    }
}
