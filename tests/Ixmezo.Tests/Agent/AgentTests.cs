/*
 * Tests the background audio agent the way the phone drives it: app calls on
 * BackgroundAudioPlayer, and track endings and state changes, against the running replacement
 * service. Each test starts a station through Phone.Play or Phone.StartStation, then polls with
 * Phone.WaitFor until the player, lock screen, primary tile, isolated storage or the service's
 * recorded plays show the expected result, because the agent updates these asynchronously. Reads
 * of Server.Plays take Server.Sync. Dispose runs Phone.Reset after every test, so the next one
 * begins with audio shut down and no listener on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppStudio.Phone;
using Microsoft.Devices;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using RalroZa.SleepFunction;
using Xunit;
using PhoneLockScreen = Windows.Phone.System.UserProfile.LockScreen;

namespace Ixmezo.Tests.Agent
{
    /// <summary>
    /// The background audio agent's jobs, driven as the phone drives them: the app's calls on the
    /// player, and the player's own state changes, against the replacement service.
    /// </summary>
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// The image the lock screen reports when no track is shown; tests compare against it to
        /// tell "cleared" from "showing the track".
        /// </summary>
        private const string DefaultLockScreen = "ms-appx:///BubblesBackground.png";

        private static BackgroundAudioPlayer Player
        {
            get { return Phone.Player; }
        }

        /// <summary>
        /// Counts the plays the service has handed out for one station, under Server.Sync, the lock
        /// these tests hold whenever they read the service's records.
        /// </summary>
        private static int PlaysOf(string stationToken)
        {
            lock (Server.Sync)
            {
                return Server.Plays.Values.Count(p => p.StationToken == stationToken);
            }
        }

        private static string LockScreenImage()
        {
            Uri image = PhoneLockScreen.GetImageUri();
            // Null when no lock screen image is set.
            return image == null ? null : image.ToString();
        }

        private static string PrimaryTileFront()
        {
            object front;
            // The first active tile is taken as the primary tile; the result is null when its
            // front has no BackgroundImage entry.
            return ShellTile.ActiveTiles.First().Shown.TryGetValue("BackgroundImage", out front) ? front.ToString() : null;
        }

        public void Dispose()
        {
            // xUnit calls this after each test, so an unfinished playback or sign-in never carries
            // over to the next test.
            Phone.Reset();
        }

        [Fact]
        public void StartingAStationPlaysItsFirstTrackWithTilesLockScreenHistoryAndTracker()
        {
            Station station = Phone.Play();

            AudioTrack track = Player.Track;
            string firstPlay;
            lock (Server.Sync)
            {
                // The first play recorded for this station is the track the agent should have
                // started with.
                firstPlay = Server.Plays.Values.First(p => p.StationToken == station.StationToken).Token;
            }

            Assert.Equal(firstPlay, TrackTagHelper.GetTrackId(track.Tag));
            Assert.Equal(track.Title, TrackTagHelper.GetTrackName(track.Tag));
            Assert.NotNull(track.AlbumArt);
            // Lock screen, tile and music hub are updated after playback begins, so these are
            // polled rather than asserted at once.
            Phone.WaitFor(() => LockScreenImage() != null && LockScreenImage().Contains("/Lockscreen/"), "the track on the lock screen");
            Phone.WaitFor(() => PrimaryTileFront() != null && PrimaryTileFront().StartsWith("isostore:"), "the now-playing tile");
            Phone.WaitFor(() => MediaHistory.Instance.NowPlaying.Title == track.Title && MediaHistory.Instance.NowPlaying.ImageStream.Length > 0, "the track with its art in the music hub");
            // the tracker's saved session ends in a played period still open
            Assert.Matches("\"End\":\"\\\\/Date\\(-62135596800000[^}]*}]", IsolatedStorageService.Instance.Read<string>("TrackerState.txt"));
        }

        [Fact]
        public void PauseAndResume()
        {
            Station station = Phone.Play();
            AudioTrack track = Player.Track;

            Player.Pause();
            // Pausing puts the default lock screen back.
            Phone.WaitFor(() => Player.PlayerState == PlayState.Paused && LockScreenImage() == DefaultLockScreen, "paused, the lock screen cleared");
            TimeSpan position = Player.Position;
            Player.Play();

            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "playing again");
            Assert.Same(track, Player.Track);
            // Resuming continues from the paused position rather than restarting the track.
            Assert.True(Player.Position >= position);
        }

        [Fact]
        public void SkipNextPlaysTheNextTrackAndTheSeventhSkipWithinAnHourIsRefused()
        {
            Station station = Phone.Play();
            // Skips until SessionHelper refuses, waiting after each skip for a different track of
            // the same station to play.
            while (SessionHelper.CanUserSkip(station.StationToken))
            {
                AudioTrack before = Player.Track;
                Player.SkipNext();
                Phone.WaitFor(() => Player.Track != before && Phone.IsPlaying(station.StationToken), "the next track");
            }

            // The skip log is stored under the station token; six entries mean six skips went
            // through before the refusal.
            Assert.Equal(6, IsolatedStorageService.Instance.Read<List<DateTime>>(station.StationToken).Count);
            // Waits for a song, because an ad allows only Pause (see the ad test), so the refused
            // skip is tried on a song.
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken) && !TrackTagHelper.GetIsAd(Player.Track.Tag), "a song playing");
            Player.Pause();
            Phone.WaitFor(() => Player.PlayerState == PlayState.Paused, "paused");
            AudioTrack held = Player.Track;
            // The seventh skip, sent while paused, is refused: Play resumes the same track.
            Player.SkipNext();
            Player.Play();
            Phone.WaitFor(() => Player.PlayerState == PlayState.Playing, "playing again");
            Assert.Same(held, Player.Track);
        }

        [Fact]
        public void TrackEndsPlayTheNextRefillingFromTheServiceAndAStationSwitchRefillsFromTheNewStation()
        {
            Station first = Phone.Play();
            int firstFill = PlaysOf(first.StationToken);

            // Needs whole tracks to end on their own, so the timeout is raised to 60 seconds.
            Phone.WaitFor(() => PlaysOf(first.StationToken) > firstFill && Phone.IsPlaying(first.StationToken), "the playlist refilled as tracks end", 60);

            // A station from another genre, so its plays are counted apart from the first
            // station's.
            Station second = Phone.CreateStation("G201");
            Phone.StartStation(second.StationToken, second.Name, second.ArtUrl);
            Phone.WaitFor(() => Phone.IsPlaying(second.StationToken), "the new station's track");
            Assert.True(PlaysOf(second.StationToken) > 0);
        }

        [Fact]
        public void AdTokenIsResolvedThroughItsMetadataAndPlayedAsAnAd()
        {
            Station station = Phone.Play();

            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken) && TrackTagHelper.GetIsAd(Player.Track.Tag), "an ad playing", 60);
            AudioTrack ad = Player.Track;
            lock (Server.Sync)
            {
                // Uri.Segments keeps each path segment's trailing slash; the third segment,
                // trimmed, is the play token that keys Server.Plays.
                Assert.Equal(Server.Plays[ad.Source.Segments[2].TrimEnd('/')].Ad.Title, ad.Title);
            }

            // An ad can only be paused, not skipped.
            Assert.Equal(EnabledPlayerControls.Pause, ad.PlayerControls);
            // Ads are not shown on the lock screen.
            Assert.Equal(DefaultLockScreen, LockScreenImage());
        }

        [Fact]
        public void SleepTimerAndListeningTimeoutPausePlay()
        {
            Station station = Phone.Play();
            AudioTrack playing = Player.Track;

            // a minute set and paused; two minutes on, its time has passed while paused: no sleep
            SleepTimer.CreateNewTimer(1);
            // Pauses the one-minute timer, then backdates both its pause time and threshold by two
            // minutes and saves them, so the agent reads a threshold already past.
            SleepTimer paused = SleepTimer.Pause();
            paused.PauseTime = paused.PauseTime.AddMinutes(-2);
            paused.SleepThreshold = paused.SleepThreshold.AddMinutes(-2);
            paused.Save();
            // At the next track the agent finds the timer paused and keeps playing.
            Phone.WaitFor(() => Player.Track != playing && Player.PlayerState == PlayState.Playing, "the next track");
            Assert.True(SleepTimer.GetExistingTimer().IsPaused);
            playing = Player.Track;

            // A timer due now; the agent pauses at the next track change, which is why the paused
            // track differs from the one playing.
            SleepTimer.CreateNewTimer(DateTime.Now);
            Phone.WaitFor(() => Player.PlayerState == PlayState.Paused, "the sleep timer's pause");
            Assert.NotSame(playing, Player.Track);
            // Firing removes the stored timer.
            Assert.Null(SleepTimer.GetExistingTimer());

            // "tune into your favorite station to carry on", as the sleep toast says
            Phone.StartStation(station.StationToken, station.Name, station.ArtUrl);
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "playing again");
            playing = Player.Track;
            // The idle time is written one minute older than the timeout; with a 60-minute timeout
            // it is 61 minutes ago.
            IsolatedStorageService.Instance.Write(DateTime.Now.AddMinutes(-SessionHelper.GetListeningTimeoutMinutes() - 1), "IdleTime.txt");
            Phone.WaitFor(() => Player.PlayerState == PlayState.Paused && SessionHelper.ShouldShowIdleMessage(), "the idle pause and message");
            // The idle pause, like the sleep pause, comes at a track change.
            Assert.NotSame(playing, Player.Track);
        }

        [Fact]
        public void ServiceErrorIsWrittenWhereTheAppReadsIt()
        {
            Phone.SignIn();

            // A station token the service does not know, so the agent's first request fails.
            Phone.StartStation("404404", "Gone", null);

            Phone.WaitFor(() => SessionHelper.ReadAudioPlayerError() != null, "the error written", 60);
            // The agent writes code 1006 where the app reads it and sets no track.
            Assert.Equal(1006, SessionHelper.ReadAudioPlayerError().Code);
            Assert.Null(Player.Track);
        }

        [Fact]
        public void StopAndShutdownClearTheSessionTilesAndLockScreen()
        {
            Station station = Phone.Play();
            Phone.WaitFor(() => LockScreenImage() != DefaultLockScreen, "the track on the lock screen");

            // Stop ends the session: the station session file is deleted and the tile goes back to
            // its app image.
            Player.Stop();
            Phone.WaitFor(() => Player.PlayerState == PlayState.Stopped && LockScreenImage() == DefaultLockScreen && PrimaryTileFront().StartsWith("appdata:"), "stopped and cleared");
            Assert.False(IsolatedStorageService.Instance.FileExists("StationSessionState"));

            Phone.StartStation(station.StationToken, station.Name, station.ArtUrl);
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken) && LockScreenImage() != DefaultLockScreen, "playing again");
            // Close (shutdown) must clear the same state as Stop.
            Player.Close();
            Phone.WaitFor(() => !IsolatedStorageService.Instance.FileExists("StationSessionState") && LockScreenImage() == DefaultLockScreen && PrimaryTileFront().StartsWith("appdata:"), "shut down and cleared");
        }

        [Fact]
        public void KidsCornerStartPlaysTheHeadOfThePlaylistRefilledAtTrackReady()
        {
            Phone.SignIn();
            Station station = Phone.CreateStation("G101");

            // The last argument is the kids-corner flag, which makes StartStation call
            // SetShouldClearPlaylist.
            Phone.StartStation(station.StationToken, station.Name, station.ArtUrl, true);

            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "a track playing");
            // The head of the stored playlist is the track after the one playing.
            string next = TrackTagHelper.GetTrackId(SessionHelper.ReadPlaylistFromIsolatedStorage(station.StationToken).AudioTracks[0].Tag);
            lock (Server.Sync)
            {
                List<string> handedOut = Server.Plays.Values.Where(p => p.StationToken == station.StationToken).Select(p => p.Token).ToList();
                // The playing track is the one handed out just before the head: if a, b, c, d were
                // handed out and the head is c, b is playing.
                Assert.Equal(handedOut[handedOut.IndexOf(next) - 1], TrackTagHelper.GetTrackId(Player.Track.Tag));
            }
        }

        [Fact]
        public void SeekIsHandledWithoutAnError()
        {
            Phone.Play();
            // Removes any earlier error so that only an error from the seek could be found.
            IsolatedStorageService.Instance.DeleteFile("AudioPlayerError");

            Player.Position = TimeSpan.FromSeconds(1);
            Player.Pause();

            Phone.WaitFor(() => Player.PlayerState == PlayState.Paused, "paused");
            // The seek, then the pause, leave no error behind.
            Assert.Null(IsolatedStorageService.Instance.Read<string>("AudioPlayerError"));
        }
    }
}
