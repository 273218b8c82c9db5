// Stand-in for the phone's System.Windows.Media.Imaging.BitmapImage. Nothing is decoded: it keeps the bytes
// and the decode size it was given.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage : BitmapSource
    {
        public int DecodePixelWidth { get; set; }

        public int DecodePixelHeight { get; set; }

        public Uri UriSource { get; set; }
    }
}
