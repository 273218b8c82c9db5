// Stand-in for the phone's System.Windows.Resources.StreamResourceInfo.
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            this.Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
