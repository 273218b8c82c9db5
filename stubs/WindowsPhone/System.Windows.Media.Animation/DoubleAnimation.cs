// Stand-in for the phone's System.Windows.Media.Animation.DoubleAnimation.
namespace System.Windows.Media.Animation
{
    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }
    }
}
