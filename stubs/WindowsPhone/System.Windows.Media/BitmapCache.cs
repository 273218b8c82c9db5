// Stand-in for the phone's System.Windows.Media.BitmapCache.
namespace System.Windows.Media
{
    public class BitmapCache : CacheMode
    {
    }
}
