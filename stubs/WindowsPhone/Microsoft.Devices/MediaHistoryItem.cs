// Stand-in for the phone's Microsoft.Devices.MediaHistoryItem: an entry of the music hub.
using System.IO;

namespace Microsoft.Devices
{
    public class MediaHistoryItem
    {
        /// <summary>The largest image the hub takes, in bytes.</summary>
        public static int MaxImageSize
        {
            get { return 16384; }
        }

        public string Title { get; set; }

        public string Source { get; set; }

        public Stream ImageStream { get; set; }
    }
}
