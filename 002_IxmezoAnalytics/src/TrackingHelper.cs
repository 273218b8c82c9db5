/*
 * Offers static entry points for playback and burst tracking. Each call builds a fresh
 * TritonTracker and awaits the matching notification.
 */
using System;
using System.Threading.Tasks;

namespace Ixmezo.Analytics
{

    public static class TrackingHelper
    {
        /// <summary>
        /// This single instance is shared by every tracker built below, so it persists across calls
        /// while trackers and communicators do not.
        /// </summary>
        private static readonly TritonTrackerDelegate TrackerDelegate = new TritonTrackerDelegate();

        private const bool TrackingEnabled = true;

        public static async Task TrackBurstOpportunity()
        {
            TritonTracker tracker = GetTracker();

            await tracker.NotifyBurstOpportunity();
        }

        public static async Task TrackStartedPlayback()
        {
            TritonTracker tracker = GetTracker();

            await tracker.NotifyPlaybackStarted();
        }

        public async static Task TrackStoppedPlayback()
        {
            TritonTracker tracker = GetTracker();

            await tracker.NotifyPlaybackStopped();
        }

        private static TritonTracker GetTracker()
        {
            // Each call gets a new communicator with its own TimeUtility.
            var communicator = new TritonCommunicator(new TimeUtility());
            return new TritonTracker(TrackerDelegate, communicator)
            {
                TrackerDelegate = TrackerDelegate
            };
        }
    }
}
