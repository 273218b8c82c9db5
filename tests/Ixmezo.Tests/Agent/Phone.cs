using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Ixmezo.ImageCaching;
using Ixmezo.PlaybackAgent;
using Ixmezo.Tests.Radio;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;
using RalroZa;
using RalroZa.Helpers;
using RalroZa.Models;
using RalroZa.SleepFunction;
using Windows.Phone.System.UserProfile;
using Xunit;

namespace Ixmezo.Tests.Agent
{
    /// <summary>
    /// The phone's side of background audio: the service running, the agent that the manifest names
    /// registered, a listener signed in as the app signs in, and the app's calls on the player.
    /// </summary>
    internal static class Phone
    {
        static Phone()
        {
            RadioService.Server.EnsureRunning();
            BackgroundAudioPlayer.AgentType = typeof(AudioPlayer);
        }

        public static BackgroundAudioPlayer Player
        {
            get { return BackgroundAudioPlayer.Instance; }
        }

        public static RealIxmezoModel Model { get; } = new RealIxmezoModel();

        /// <summary>A new listener, signed in as SignInViewModel does; the lock screen is the app's.</summary>
        public static void SignIn()
        {
            LockScreenManager.IsProvidedByCurrentApplication = true;
            SessionHelper.ClearIdleTime();
            SleepTimer.ClearSleepTimer();
            // the app and its agent share one process here: the last listener's stored sign-in goes, or the agent reads it back
            SessionHelper.ClearAuthenticationInfo();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            Call<UserCreateUserResponse>(done => Model.UserCreateUser(email, "secret123", "10001", 1990, "female", false, done));
            UserLoginResult login = Call<UserLoginResponse>(done => Model.AuthUserLogin(email, "secret123", done)).Result;
            SessionHelper.SetAuthenticationToken(login.UserAuthToken);
            SessionHelper.UserId = login.UserId;
            SessionHelper.SetListeningTimeoutMinutes(login.ListeningTimeoutMinutes);
        }

        /// <summary>A station of the listener's, made from a genre station of the catalogue.</summary>
        public static Station CreateStation(string genreStationToken)
        {
            return Call<Station>(done => Model.StationCreateStationUsingMusicToken(genreStationToken, done));
        }

        /// <summary>What NowPlayingViewModel does to start a station: a new session, no track, Play.</summary>
        public static void StartStation(string stationToken, string name, string artUrl, bool kidsCorner = false)
        {
            SessionHelper.DeleteStationSession();
            if (kidsCorner)
            {
                SessionHelper.SetShouldClearPlaylist();
            }

            Player.Track = null;
            SessionHelper.ResetAudioPlayerError();
            SessionHelper.WriteStationSessionToIsolatedStorage(stationToken, name, CachedImageWorker.GetCachedFilePath(artUrl), kidsCorner);
            Player.Play();
        }

        /// <summary>Starts a new station of a new listener and waits until its first track plays.</summary>
        public static Station Play(string genreStationToken = "G101")
        {
            SignIn();
            Station station = CreateStation(genreStationToken);
            StartStation(station.StationToken, station.Name, station.ArtUrl);
            WaitFor(() => IsPlaying(station.StationToken), "the station's first track playing");
            return station;
        }

        /// <summary>
        /// The phone as a test leaves it: background audio shut down with no track, the agent done with the
        /// shutdown (which ends the station session and clears ShouldPause), and the device tied to no listener.
        /// </summary>
        public static void Reset()
        {
            Player.Close();
            SessionHelper.ClearIdleTime();
            Player.Pause();
            WaitFor(() => IsolatedStorageService.Instance.FileExists("IdleTime.txt"), "the agent done with the shutdown");
            RadioClient.FreeDevice();
            SessionHelper.SetDeviceNotAssociated();
        }

        public static bool IsPlaying(string stationToken)
        {
            AudioTrack track = Player.Track;
            return Player.PlayerState == PlayState.Playing && track != null && TrackTagHelper.GetStationToken(track.Tag) == stationToken;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "Waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for a model call's callback and answers its result.</summary>
        public static T Call<T>(Action<Action<Exception, T>> call)
        {
            var done = new TaskCompletionSource<T>();
            call((e, result) =>
            {
                if (e != null)
                {
                    done.SetException(e);
                }
                else
                {
                    done.SetResult(result);
                }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
        }
    }
}
