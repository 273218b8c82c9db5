// Stand-in for the phone's System.Windows.Media.Imaging.BitmapSource. Nothing is drawn: a bitmap keeps the
// bytes it was given.
using System.IO;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public byte[] Data { get; private set; }

        public void SetSource(Stream streamSource)
        {
            using (var copy = new MemoryStream())
            {
                streamSource.CopyTo(copy);
                this.Data = copy.ToArray();
            }
        }
    }
}
