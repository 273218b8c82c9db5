// Stand-in for the phone's System.Windows.Media.Animation.Timeline.
namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }
}
