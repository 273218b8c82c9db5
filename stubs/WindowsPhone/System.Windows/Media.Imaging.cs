// Stand-in for the Windows Phone 8 SDK's imaging types (System.Windows.Media.Imaging).
// Nothing is drawn: a bitmap keeps the bytes it was given.
using System.IO;

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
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
