// Stand-in for the phone's Microsoft.Devices.MediaHistory: what the phone's music hub shows as now playing
// (its image read when it is set), written to the console and kept for a test to read.
using System;
using System.IO;

namespace Microsoft.Devices
{
    public sealed class MediaHistory
    {
        private static readonly MediaHistory instance = new MediaHistory();

        private MediaHistoryItem nowPlaying;

        public static MediaHistory Instance
        {
            get { return instance; }
        }

        public MediaHistoryItem NowPlaying
        {
            get
            {
                return this.nowPlaying;
            }

            set
            {
                var image = new MemoryStream();
                value.ImageStream.CopyTo(image);
                this.nowPlaying = new MediaHistoryItem { Title = value.Title, Source = value.Source, ImageStream = image };
                Console.WriteLine("Now playing: " + value.Title + (image.Length > 0 ? " (with art)" : string.Empty));
            }
        }
    }
}
