// Stand-in for the phone's System.Windows.Media.GeneralTransform: nothing is laid out, so it moves no point.
namespace System.Windows.Media
{
    public class GeneralTransform
    {
        public Point Transform(Point point)
        {
            return point;
        }
    }
}
