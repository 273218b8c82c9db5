// Stand-in for the phone's System.Windows.Media.Animation.Storyboard: nothing is drawn, so Begin sets each
// animation's target property to its end value at once and then completes.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace System.Windows.Media.Animation
{
    public class Storyboard : Timeline
    {
        private static readonly ConditionalWeakTable<Timeline, DependencyObject> targets = new ConditionalWeakTable<Timeline, DependencyObject>();

        private static readonly ConditionalWeakTable<Timeline, PropertyPath> properties = new ConditionalWeakTable<Timeline, PropertyPath>();

        public Storyboard()
        {
            this.Children = new List<Timeline>();
        }

        public event EventHandler Completed;

        public IList<Timeline> Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            targets.AddOrUpdate(timeline, target);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            properties.AddOrUpdate(element, path);
        }

        public void Begin()
        {
            foreach (Timeline child in this.Children)
            {
                DependencyObject target;
                PropertyPath path;
                var animation = child as DoubleAnimation;
                if (animation != null && animation.To.HasValue && targets.TryGetValue(child, out target)
                    && properties.TryGetValue(child, out path) && path.Path is DependencyProperty)
                {
                    target.SetValue((DependencyProperty)path.Path, animation.To.Value);
                }
            }

            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This is empty here, so the values Begin set stay. Silverlight's Stop returns animated
        /// properties to their base values.
        /// </summary>
        public void Stop()
        {
        }
    }
}
