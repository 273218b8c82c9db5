// Stand-in for the phone's System.Windows.Media.Imaging.WriteableBitmap. It renders nothing: a snapshot of an
// element is blank (see Extensions.SaveJpeg).
namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(UIElement element, Transform transform)
        {
        }
    }
}
