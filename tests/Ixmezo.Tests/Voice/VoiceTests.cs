/*
 * Drives voice commands end to end against the simulated phone, app and server. The constructor
 * signs in, starts the app and waits for its command set to be installed, and Dispose closes the
 * app after each test. Say recognizes a command, relaunches the app with the resulting URI and
 * records the feedback text followed by the pages shown. It also checks that this text matches
 * what the phone last spoke. The two facts use it to check which page each command opens and its
 * effects on the player, the server's ratings and the stored skip history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Stations;
using Ixmezo.ViewModels;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;
using RadioService;
using RalroZa.Models;
using Windows.Phone.Speech.Synthesis;
using Windows.Phone.Speech.VoiceCommands;
using Xunit;

namespace Ixmezo.Tests.Voice
{
    /// <summary>
    /// Voice commands end to end: the app installs its definition at launch; the phone, hearing a command, speaks its
    /// feedback and launches the app at VoiceCommandLaunch with its query; the page shows the feedback and runs it.
    /// </summary>
    public class VoiceTests : IDisposable
    {
        public VoiceTests()
        {
            Phone.SignIn();
            AppDriver.Start();
            // Tests read InstalledCommandSets directly, so each one blocks here until the launch
            // has installed the definition.
            Phone.WaitFor(() => VoiceCommandService.InstalledCommandSets.ContainsKey("IxmezoCommandSet"), "the voice commands installed");
        }

        public void Dispose()
        {
            AppDriver.Close();
        }

        /// <summary>The phone hears the command, speaks its feedback and launches the app with it; answers the pages shown.</summary>
        private static List<string> Say(string command, string searchTerms = null)
        {
            // The first entry is the launch page's loading text and the rest are the type names of
            // the other pages, in the order they were shown.
            var pages = new List<string>();
            Uri launch = VoiceCommandService.Recognize(command, searchTerms);
            AppDriver.Start(launch.OriginalString, shown: page =>
            {
                var voice = page as Ixmezo.Views.VoiceCommandLaunch;
                if (voice == null)
                {
                    pages.Add(page.GetType().Name);
                    return;
                }

                // the page makes its view model in OnNavigatedTo, once it knows the listener is signed in
                Action read = null;
                // read is declared null first so the lambda can re-queue itself on the dispatcher
                // until the view model exists. It stops once the frame has moved off the page, so
                // the loop cannot outlive it.
                read = () =>
                {
                    if (voice.ViewModel != null)
                    {
                        pages.Add(((VoiceCommandLaunchViewModel)voice.ViewModel).LoadingText);
                    }
                    else if (Ixmezo.App.RootFrame.Content == voice)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(read);
                    }
                };
                Deployment.Current.Dispatcher.BeginInvoke(read);
            });
            // More than one entry means the feedback text and at least one following page have
            // arrived. The list is read through AppDriver.Ui so it is touched on the same thread
            // that fills it.
            Phone.WaitFor(() => AppDriver.Ui(() => pages.Count > 1), "the command's page");
            lock (SpeechSynthesizer.Spoken)
            {
                // The feedback the page shows must equal the last phrase the phone spoke.
                Assert.Equal(SpeechSynthesizer.Spoken.Last(), pages[0]);
            }

            return pages;
        }

        private static bool Rated(string stationToken, bool isPositive)
        {
            lock (Server.Sync)
            {
                // This is true if any recorded rating for the station has the given polarity. It
                // is read under Server.Sync.
                return Server.Feedbacks.Any(f => f.StationToken == stationToken && f.IsPositive == isPositive);
            }
        }

        [Fact]
        public void TrackCommandsActOnThePlayingTrackOrSayNoneIsPlaying()
        {
            XElement set = VoiceCommandService.InstalledCommandSets["IxmezoCommandSet"];
            // The installed set must declare exactly these nine commands, in this order.
            Assert.Equal(
                new[] { "IxmezoFindStation", "IxmezoSearch", "IxmezoLikeTrack", "IxmezoDislikeTrack", "IxmezoPlayTrack", "IxmezoPauseTrack", "IxmezoSkipTrack", "IxmezoShuffle", "IxmezoCreateStation" },
                set.Elements().Where(e => e.Name.LocalName == "Command").Select(e => (string)e.Attribute("Name")));

            // With nothing playing, pause still speaks its feedback but lands on MainPage and
            // posts the no-track message.
            Assert.Equal(new[] { AppResources.IxmezoPauseTrackFeedback, "MainPage" }, Say("IxmezoPauseTrack"));
            Assert.Contains(": " + AppResources.IxmezoTrackCommandNoIxmezoTrackMessage, AppDriver.Messages);

            Station station = Phone.CreateStation("G101");
            // Clearing the station's stored list lets the final count see only this test's two
            // skips: the one asked for below and the one after the dislike.
            IsolatedStorageService.Instance.DeleteFile(station.StationToken);
            Phone.StartStation(station.StationToken, station.Name, station.ArtUrl);
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "the station playing");

            // Once the station is playing, the same command opens NowPlaying for that station
            // instead of MainPage.
            Assert.Equal(new[] { AppResources.IxmezoPauseTrackFeedback, "NowPlaying" }, Say("IxmezoPauseTrack"));
            Phone.WaitFor(() => Phone.Player.PlayerState == PlayState.Paused, "paused");
            Assert.Equal(station.StationToken, StationsApp.Shown("NowPlaying")["stationToken"]);
            Say("IxmezoPlayTrack");
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "playing again");
            AudioTrack before = Phone.Player.Track;
            Say("IxmezoSkipTrack");
            // The skip is confirmed by a different track object while the same station keeps
            // playing.
            Phone.WaitFor(() => Phone.Player.Track != before && Phone.IsPlaying(station.StationToken), "the next track");

            Say("IxmezoLikeTrack");
            Phone.WaitFor(() => Rated(station.StationToken, true), "the track liked");
            StationsApp.NowPlaying();
            Say("IxmezoDislikeTrack");
            Phone.WaitFor(() => Rated(station.StationToken, false), "the track disliked");
            // the agent skips once the rating is taken; the page it opens meanwhile may close the player that it finds stopped with no track
            Phone.WaitFor(() => IsolatedStorageService.Instance.Read<List<DateTime>>(station.StationToken).Count == 2, "the skip counted");
            Assert.Equal(station.StationToken, StationsApp.Shown("NowPlaying")["stationToken"]);
        }

        [Fact]
        public void FindSearchShuffleAndCreateOpenTheirStationOrSearch()
        {
            Phone.CreateStation("G101");
            Phone.CreateStation("G201");

            Assert.Equal(new[] { AppResources.IxmezoFindStationFeedback, "NowPlaying" }, Say("IxmezoFindStation", "the paper lanterns"));
            Assert.StartsWith("The Paper Lanterns", StationsApp.NowPlaying()["stationName"]);

            Assert.Equal(new[] { AppResources.IxmezoSearchFeedback, "Search" }, Say("IxmezoSearch", "jazz"));
            Assert.Equal("jazz", StationsApp.Shown("Search")["searchText"]);

            Assert.Equal(new[] { AppResources.IxmezoShuffleFeedback, "NowPlaying" }, Say("IxmezoShuffle"));
            string shuffle = StationsApp.NowPlaying()["stationToken"];
            lock (Server.Sync)
            {
                // Shuffle must open a quick mix station, which is checked on the server's copy.
                Assert.True(Server.Stations[shuffle].IsQuickMix);
            }

            // Only the first two entries are compared, because creating a station may show further
            // pages after Search.
            Assert.Equal(new[] { AppResources.IxmezoCreateStationFeedback, "Search" }, Say("IxmezoCreateStation", "swing").Take(2));
            // The created station ends up playing, with the spoken term as the start of its name.
            Assert.StartsWith("Swing", StationsApp.NowPlaying()["stationName"]);
        }
    }
}
