using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ixmezo.Analytics;
using Microsoft.AppStudio.Phone;
using RadioService;
using Xunit;

namespace Ixmezo.Tests.Analytics
{
    /// <summary>
    /// Listener tracking as the audio agent drives it through TrackingHelper, against the tracker's
    /// routes of the running replacement service.
    /// </summary>
    public class TrackingTests
    {
        private const string StateFile = "TrackerState.txt";

        private const string ListenerIdFile = "TrackingListenerId.txt";

        public TrackingTests()
        {
            Server.EnsureRunning();

            // A fresh install: no saved state or listener id, and nothing in the shared delegate's memory.
            IsolatedStorageService.Instance.DeleteFile(StateFile);
            IsolatedStorageService.Instance.DeleteFile(ListenerIdFile);
            ForgetStateInMemory();
        }

        [Fact]
        public async Task PlaybackStartAsksListenerIdOnceAndStartsSession()
        {
            int listeners = Recorded(Server.Listeners).Count;

            await TrackingHelper.TrackStartedPlayback();
            await TrackingHelper.TrackStartedPlayback();

            Assert.Equal(listeners + 1, Recorded(Server.Listeners).Count);
            string listenerId = Recorded(Server.Listeners).Last();
            var session = Assert.Single(Recorded(Server.TrackerSessions), s => s.ListenerId == listenerId);
            Assert.Equal("9718", session.StationId);
        }

        [Fact]
        public async Task BurstOpportunitySendsPingsOfEachMinutePlayed()
        {
            await TrackingHelper.TrackStartedPlayback();
            // Two and a half minutes of play: the saved period is moved back by that much.
            long start = ShiftPlayedPeriod(-150000);

            await TrackingHelper.TrackBurstOpportunity();

            var session = Recorded(Server.TrackerSessions).Last();
            var burst = Assert.Single(Recorded(Server.Bursts), b => b.SessionId == session.SessionId);
            Assert.Equal(session.ListenerId, burst.ListenerId);
            Assert.Equal(new[] { start, start + 60000, start + 120000, burst.BurstTime }, burst.Pings);
            Assert.InRange(burst.BurstTime - start, 150000, 160000);
        }

        [Fact]
        public async Task StopClosesPlayedPeriod()
        {
            await TrackingHelper.TrackStartedPlayback();
            long start = ShiftPlayedPeriod(-30000);

            await TrackingHelper.TrackStoppedPlayback();
            await TrackingHelper.TrackBurstOpportunity();

            var session = Recorded(Server.TrackerSessions).Last();
            var burst = Assert.Single(Recorded(Server.Bursts), b => b.SessionId == session.SessionId);
            Assert.Equal(2, burst.Pings.Count);
            Assert.Equal(start, burst.Pings[0]);
            Assert.InRange(burst.Pings[1], start + 30000, burst.BurstTime);
        }

        [Fact]
        public async Task StateSurvivesNewInstanceThroughStateFile()
        {
            await TrackingHelper.TrackStartedPlayback();
            int listeners = Recorded(Server.Listeners).Count;
            var session = Recorded(Server.TrackerSessions).Last();

            // The agent's process ends: a new one knows only the isolated store.
            ForgetStateInMemory();
            await TrackingHelper.TrackStartedPlayback();
            await TrackingHelper.TrackBurstOpportunity();

            Assert.Equal(listeners, Recorded(Server.Listeners).Count);
            Assert.Single(Recorded(Server.TrackerSessions), s => s.ListenerId == session.ListenerId);
            var burst = Assert.Single(Recorded(Server.Bursts), b => b.SessionId == session.SessionId);
            Assert.Equal(session.ListenerId, burst.ListenerId);
        }

        /// <summary>A copy of what the service recorded, taken while no request changes it.</summary>
        private static List<T> Recorded<T>(List<T> records)
        {
            lock (Server.Sync)
            {
                return records.ToList();
            }
        }

        private static void ForgetStateInMemory()
        {
            object trackerDelegate = typeof(TrackingHelper).GetField("TrackerDelegate", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            typeof(TritonTrackerDelegate).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(trackerDelegate, null);
        }

        /// <summary>
        /// Moves the saved open period's start by the given milliseconds, as if that much time had
        /// passed, and returns the new start.
        /// </summary>
        private static long ShiftPlayedPeriod(long milliseconds)
        {
            long start = 0;
            string state = IsolatedStorageService.Instance.Read<string>(StateFile);
            state = Regex.Replace(state, @"""Start"":""\\/Date\((\d+)\)\\/""", m =>
            {
                start = long.Parse(m.Groups[1].Value) + milliseconds;
                return m.Value.Replace(m.Groups[1].Value, start.ToString());
            });
            IsolatedStorageService.Instance.Write(state, StateFile);
            ForgetStateInMemory();
            return start;
        }
    }
}
