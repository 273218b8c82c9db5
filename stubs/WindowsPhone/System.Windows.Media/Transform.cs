// Stand-in for the phone's System.Windows.Media.Transform (the code passes only null).
namespace System.Windows.Media
{
    public abstract class Transform : DependencyObject
    {
    }
}
