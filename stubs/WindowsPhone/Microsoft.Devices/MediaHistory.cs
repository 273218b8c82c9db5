// Stand-in for the phone's Microsoft.Devices.MediaHistory: what the phone's music hub shows as now playing,
// written to the console and kept for a test to read.
using System;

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
                this.nowPlaying = value;
                Console.WriteLine("Now playing: " + value.Title + (value.ImageStream.Length > 0 ? " (with art)" : string.Empty));
            }
        }
    }
}
