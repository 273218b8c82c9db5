namespace Ixmezo.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Walks the visual tree below an element.
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// Every element below the given one, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (DependencyObject descendant in child.GetVisualDescendants())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The first element of type T below the given one, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualDescendants().OfType<T>().FirstOrDefault();
        }
    }
}
