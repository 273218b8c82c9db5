/*
 * Drives the now-playing page the way the user would, through its view model, against the service
 * and the phone's player and agent. Open starts the app at a station's now-playing path and waits
 * until that station plays and the page shows the player's track. Pause loops until a song, not an
 * ad, is paused, so the track acted on stays selected. The view model is read and driven on the UI
 * thread through Ui.Run and Execute. Last waits for a list of shown dialogs or tasks to grow past
 * a count taken before the action. Service records are read under Server.Sync. Open must run
 * before vm is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.ViewModels;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Tasks;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;
using Ui = Ixmezo.Tests.LockScreen.UiThread;
using Views = Ixmezo.Views;

namespace Ixmezo.Tests.Playing
{
    /// <summary>
    /// The now-playing page's jobs, driven as the user and the phone drive them: the app started behind the
    /// licence check at a station of a signed-in listener, against the service and the phone stand-in's player and agent.
    /// </summary>
    public class NowPlayingTests : IDisposable
    {
        /// <summary>
        /// A station created for the signed-in listener, fresh for each test instance.
        /// </summary>
        private readonly Station station;

        /// <summary>
        /// Null until Open runs. Each Open replaces it with the view model of the page that is then
        /// showing.
        /// </summary>
        private NowPlayingViewModel vm;

        public NowPlayingTests()
        {
            Phone.SignIn();
            this.station = Phone.CreateStation("G101");
            // the phone's store outlives the service, whose station tokens start again with each run
            IsolatedStorageService.Instance.DeleteFile(this.station.StationToken);
        }

        public void Dispose()
        {
            // xUnit calls this after each test, so the next test starts its own app.
            AppDriver.Close();
        }

        private DisplayedTrack Selected
        {
            // Each read goes to the UI thread and can return a different track once playback moves
            // on.
            get { return Ui.Run(() => this.vm.SelectedTrack); }
        }

        /// <summary>Starts the app behind the licence check at a station's now-playing page (as its tile does), and waits for its first track there.</summary>
        private void Open(Station opened)
        {
            AppDriver.Start(Views.NowPlaying.Path(opened.StationToken, opened.Name, opened.ArtUrl, false).OriginalString);
            Phone.WaitFor(() => Phone.IsPlaying(opened.StationToken), "the station playing");
            // The frame's content is cast to NowPlaying, which holds only if the start path has
            // landed there.
            this.vm = Ui.Run(() => (NowPlayingViewModel)((Views.NowPlaying)Ixmezo.App.RootFrame.Content).ViewModel);
            // Waiting until the shown track matches the player's makes later checks compare
            // against the track that is actually playing.
            this.WaitForTrack();
        }

        /// <summary>Pauses a song (not an ad), so that the track the user acts on stays the one shown: the service's tracks last seconds.</summary>
        private void Pause()
        {
            // A pause can end on an ad, or in a state other than Paused. In either case play
            // resumes and the loop tries again on a later track.
            while (true)
            {
                Phone.WaitFor(() => Phone.Player.PlayerState == PlayState.Playing, "playing");
                Execute(this.vm.PauseCommand);
                Phone.WaitFor(() => Phone.Player.PlayerState != PlayState.Playing, "paused");
                if (Phone.Player.PlayerState == PlayState.Paused && !TrackTagHelper.GetIsAd(Phone.Player.Track.Tag))
                {
                    break;
                }

                Execute(this.vm.PlayCommand);
            }

            // The player is paused already; this waits for the page to report it, and for its
            // shown track to match again.
            Phone.WaitFor(() => Ui.Run(() => this.vm.IsPaused), "paused on the page");
            this.WaitForTrack();
        }

        private void WaitForTrack()
        {
            // The null checks let the wait keep polling instead of throwing while no track or
            // track model is set.
            Phone.WaitFor(() => Ui.Run(() => this.vm.SelectedTrack != null && this.vm.SelectedTrack.TrackModel != null
                && this.vm.SelectedTrack.TrackModel.IsTrackMatch(Phone.Player.Track)), "the playing track shown");
        }

        private static void Execute(System.Windows.Input.ICommand command)
        {
            // Commands are run with a null parameter, and the lambda returns true only so that Run
            // has a value.
            Ui.Run(() => { command.Execute(null); return true; });
        }

        private static T Last<T>(List<T> shown, int before)
        {
            // The count is compared with one taken before the action, so an older entry cannot
            // satisfy the wait. The list is locked while it is read.
            Phone.WaitFor(() => { lock (shown) { return shown.Count > before; } }, "the " + typeof(T).Name);
            lock (shown)
            {
                return shown.Last();
            }
        }

        [Fact]
        public void OpeningAStationPlaysItWithItsNameArtAndProgress()
        {
            this.Open(this.station);

            AudioTrack track = Phone.Player.Track;
            // Opening the station records it as now playing and stores its name in the session.
            Assert.Equal(this.station.StationToken, SessionHelper.ReadNowPlayingStationId());
            Assert.Equal(this.station.Name, SessionHelper.CurrentStationName);
            // Waiting until progress is above zero makes sure the time fields below have been
            // filled from a running track.
            Phone.WaitFor(() => Ui.Run(() => this.vm.TrackProgress > 0), "the progress moving");
            Ui.Run(() =>
            {
                Assert.Equal(this.station.Name, this.vm.StationName);
                Assert.Equal(track.Title, this.vm.SelectedTrack.Title);
                Assert.Equal(track.AlbumArt, this.vm.SelectedTrack.AlbumArt);
                // Times are two-digit minutes and seconds, and the remaining time carries a
                // leading minus.
                Assert.Matches("^\\d\\d:\\d\\d$", this.vm.CurrentTime);
                Assert.Matches("^-\\d\\d:\\d\\d$", this.vm.RemainingTime);
                return true;
            });
        }

        [Fact]
        public void PauseAndPlayThenSkipUntilTheSkipLimitMessage()
        {
            this.Open(this.station);

            this.Pause();
            Execute(this.vm.PlayCommand);
            Phone.WaitFor(() => Phone.IsPlaying(this.station.StationToken), "playing again");

            AudioTrack first = Phone.Player.Track;
            var notifiers = new List<string>();
            // Records the thread name of every property change the skip causes, so the assertion
            // below can check where each change was raised.
            this.vm.PropertyChanged += (sender, e) => { lock (notifiers) { notifiers.Add(System.Threading.Thread.CurrentThread.Name); } };
            Execute(this.vm.SkipNextCommand);
            Phone.WaitFor(() => Phone.Player.Track != first && Phone.IsPlaying(this.station.StationToken), "the next track");
            this.WaitForTrack();
            lock (notifiers)
            {
                Assert.All(notifiers, name => Assert.Equal("UI", name)); // the page's bindings are told on the UI thread
            }

            // Six entries dated now are written under the station's token, so the next skip must
            // be refused with the skip limit message.
            IsolatedStorageService.Instance.Write(Enumerable.Repeat(DateTime.Now, 6).ToList(), this.station.StationToken);
            // The count is taken before the skip, so Last only returns a message shown after it.
            int shown = MessageBox.Shown.Count;
            AudioTrack held = Phone.Player.Track;
            Execute(this.vm.SkipNextCommand);
            Assert.EndsWith(Ixmezo.Resources.AppResources.Error_ExceededSkipLimit, Last(MessageBox.Shown, shown));
            // The player's track is the same object, so the refused skip did not move playback.
            Assert.Same(held, Phone.Player.Track);
        }

        [Fact]
        public void AnUpdateWithNoTrackStartsThePlayerAndUnloadLetsGoOfIt()
        {
            this.Open(this.station);
            // Closing the player and waiting until the agent clears the station id ensures the
            // later restart comes from the view model's calls.
            Phone.Player.Close();
            Phone.WaitFor(() => string.IsNullOrEmpty(SessionHelper.ReadNowPlayingStationId()), "the agent done with the shutdown");
            Ui.Run(() =>
            {
                // what the page does on leaving, then on a back or reset arrival with the player closed
                this.vm.Unload();
                this.vm.StationId = this.station.StationToken;
                this.vm.UpdateUI();
                this.vm.Unload();
                return true;
            });
            Phone.WaitFor(() => Phone.IsPlaying(this.station.StationToken), "the station playing again");
            AppDriver.Settle();
            Assert.Equal(0, Ui.Run(() => this.vm.TrackHistory.Count)); // the unloaded view model no longer follows the player
        }

        [Fact]
        public void RatingsSleepAndBookmarkReachTheServiceAndTheTrack()
        {
            this.Open(this.station);
            // Pausing first keeps the liked track selected while the rating, bookmark and store
            // checks run.
            this.Pause();

            DisplayedTrack liked = this.Selected;
            Execute(liked.ThumbsUpCommand);
            Phone.WaitFor(() => Ui.Run(() => liked.IsFeedbackPositive == true), "the thumbs up shown");
            // After the thumbs up, field 2 of the pipe-separated tag reads "1" on the player's
            // track and on the stored history entry for the same track.
            Assert.Equal("1", Phone.Player.Track.Tag.Split('|')[2]);
            Assert.Equal("1", SessionHelper.ReadPreviousTracksFromIsolatedStorage(this.station.StationToken).First(t => t.IsTrackMatch(liked.TrackModel)).Tag.Split('|')[2]);
            lock (Server.Sync)
            {
                // Plays maps the track token to its song, and the feedback is looked up by song
                // and station. Single requires exactly one record.
                Assert.True(Server.Feedbacks.Single(f => f.SongToken == Server.Plays[liked.TrackToken].Song.Token && f.StationToken == this.station.StationToken).IsPositive);
            }

            Execute(this.vm.BookmarkCommand);
            // The command sets its progress message at once, before the service call ends.
            Assert.Equal(Ixmezo.Resources.AppResources.NowPlaying_AddingBookmarkMessage, Ui.Run(() => this.vm.ProgressMessage));
            Phone.WaitFor(() => Ui.Run(() => !this.vm.IsLoading && string.IsNullOrEmpty(this.vm.ProgressMessage)), "the bookmark message gone", 10);

            DisplayedTrack disliked = this.Selected;
            Execute(disliked.ThumbsDownCommand);
            // A thumbs down moves playback off the disliked track.
            Phone.WaitFor(() => Phone.Player.Track != null && !Phone.Player.Track.IsTrackMatch(liked.TrackModel), "the disliked track skipped");

            // Waiting for a song that is not an ad gives the sleep command a track it acts on.
            Phone.WaitFor(() => Ui.Run(() => this.vm.SelectedTrack.TrackModel != null && !this.vm.SelectedTrack.IsAd), "a song shown");
            Execute(this.vm.TiredOfTrackCommand);
            Assert.Equal(Ixmezo.Resources.AppResources.NowPlaying_SleepMessage, Ui.Run(() => this.vm.ProgressMessage));
            Phone.WaitFor(() => { lock (Server.Sync) { return Server.Sleeps.Any(s => s.UserId == SessionHelper.UserId); } }, "the song put to sleep");
            lock (Server.Sync)
            {
                // The one feedback record for the song now reads negative, so the thumbs down
                // replaced the earlier thumbs up rather than adding a second record.
                Assert.False(Server.Feedbacks.Single(f => f.SongToken == Server.Plays[liked.TrackToken].Song.Token && f.StationToken == this.station.StationToken).IsPositive);
                // The bookmark was made while the liked song was selected, so it must name that
                // song and the listener.
                Assert.Contains(Server.Bookmarks, b => b.SongToken == Server.Plays[liked.TrackToken].Song.Token && b.UserId == SessionHelper.UserId);
            }
        }

        [Fact]
        public void TrackInformationShowsTheTrackAndWhyItPlays()
        {
            this.Open(this.station);
            DisplayedTrack track = this.Selected;

            Execute(track.ViewTrackInformationCommand);
            Phone.WaitFor(() => Ui.Run(() => Ixmezo.App.RootFrame.Content is Views.TrackInformation page && page.ViewModel != null), "the track information");
            var info = Ui.Run(() => (TrackInformationViewModel)((Views.TrackInformation)Ixmezo.App.RootFrame.Content).ViewModel);
            Phone.WaitFor(() => Ui.Run(() => info.WhyThisTrack != null), "why this track");
            Ui.Run(() =>
            {
                // Name, artist, album and station are compared in that order as one array.
                Assert.Equal(new[] { track.Title, track.Artist, track.Album, this.station.Name }, new[] { info.TrackName, info.Artist, info.Album, info.StationName });
                Assert.Equal(track.AlbumArt, info.AlbumArt);
                Assert.Matches("^We played this track because it features [A-Za-z ]+ music and similar to .+\\.$", info.WhyThisTrack);
                return true;
            });

            // a name with a plus sign and a percent sign shows as it is
            Ui.Run(() => Ixmezo.App.RootFrame.Navigate(Views.TrackInformation.Path(track.TrackToken, "Rock + Roll 100%", track.Artist)));
            // Comparing with info tells the new page apart from the one still showing before.
            Phone.WaitFor(() => Ui.Run(() => Ixmezo.App.RootFrame.Content is Views.TrackInformation page && page.ViewModel != null && page.ViewModel != info), "the second track information");
            Assert.Equal("Rock + Roll 100%", Ui.Run(() => ((TrackInformationViewModel)((Views.TrackInformation)Ixmezo.App.RootFrame.Content).ViewModel).TrackName));

            // a song station's seed song has one trait, shown alone
            this.Open(Phone.CreateStation("S1"));
            DisplayedTrack seedSong = null;
            // The assignment inside the lambda keeps the history entry found by title for the
            // steps that follow.
            Phone.WaitFor(() => (seedSong = Ui.Run(() => this.vm.TrackHistory.FirstOrDefault(t => t.TrackModel != null && t.Title == "Streetlight Song"))) != null, "the seed song shown");
            Execute(seedSong.ViewTrackInformationCommand);
            Phone.WaitFor(() => Ui.Run(() => Ixmezo.App.RootFrame.Content is Views.TrackInformation page && page.ViewModel != null), "the seed song's information");
            info = Ui.Run(() => (TrackInformationViewModel)((Views.TrackInformation)Ixmezo.App.RootFrame.Content).ViewModel);
            Phone.WaitFor(() => Ui.Run(() => info.WhyThisTrack != null), "why the seed song");
            Assert.Equal("We played this track because it features Rock music.", Ui.Run(() => info.WhyThisTrack));
        }

        [Fact]
        public void NewStationFromTheArtistPlays()
        {
            this.Open(this.station);
            this.Pause();
            DisplayedTrack track = this.Selected;

            Execute(this.vm.NewStationCommand);
            Phone.WaitFor(() => Ui.Run(() => this.vm.StartStationPopup.IsOpen), "the new-station popup");
            Execute(this.vm.StartStationArtistCommand);
            // The wait ends once the player is playing a station other than the one opened. That
            // station's token identifies the new station.
            Phone.WaitFor(() => Phone.Player.Track != null && TrackTagHelper.GetStationToken(Phone.Player.Track.Tag) != this.station.StationToken && Phone.Player.PlayerState == PlayState.Playing, "the new station playing");
            string created = TrackTagHelper.GetStationToken(Phone.Player.Track.Tag);
            lock (Server.Sync)
            {
                // The new station's name on the service starts with the artist of the track that
                // was selected.
                Assert.StartsWith(track.Artist, Server.Stations[created].Name);
            }

            this.WaitForTrack();
            Assert.False(Ui.Run(() => this.vm.StartStationPopup.IsOpen));
            Assert.Equal(created, Ui.Run(() => this.vm.StationId));
            Assert.Equal(Ui.Run(() => this.vm.StationName), SessionHelper.CurrentStationName);
        }

        [Fact]
        public void SharingTheStationAndTheTrackAndBuyingIt()
        {
            this.Open(this.station);
            this.Pause();
            DisplayedTrack track = this.Selected;
            // Expected links. WebUtility.UrlEncode turns spaces into '+', so artist, album and
            // title are escaped the same way the share text must be.
            string stationLink = "http://localhost/share?stationId=" + this.station.StationToken + "&shared=True";
            string trackLink = "http://localhost/music/" + WebUtility.UrlEncode(track.Artist) + "/" + WebUtility.UrlEncode(track.Album) + "/" + WebUtility.UrlEncode(track.Title);

            Execute(this.vm.ShareOverlayCommand);
            Phone.WaitFor(() => Ui.Run(() => this.vm.SharePopup.IsOpen), "the share popup");
            Execute(this.vm.ShareStationCommand);
            Phone.WaitFor(() => Ui.Run(() => this.vm.ShareOptionsPopup.IsOpen && !this.vm.SharePopup.IsOpen), "the share options");
            // Counts are taken before sharing, so Last returns only what these commands show.
            int sms = SmsComposeTask.Shown.Count, links = ShareLinkTask.Shown.Count;
            Execute(this.vm.ShareSMSCommand);
            Assert.Equal("Listen to my station " + this.station.Name + " on Ixmezo: " + stationLink, Last(SmsComposeTask.Shown, sms).Body);
            Execute(this.vm.ShareTwitterCommand);
            Assert.Equal(new Uri(stationLink), Last(ShareLinkTask.Shown, links).LinkUri);
            // Sharing closes the options popup.
            Assert.False(Ui.Run(() => this.vm.ShareOptionsPopup.IsOpen));

            Execute(this.vm.ShareTrackCommand);
            sms = SmsComposeTask.Shown.Count;
            Execute(this.vm.ShareSMSCommand);
            Assert.Equal("Listen to " + track.Title + " on my station " + this.station.Name + " on Ixmezo: " + trackLink, Last(SmsComposeTask.Shown, sms).Body);

            // The chooser's result is set before the command, so the e-mail share gets this
            // address without a chooser.
            EmailAddressChooserTask.ChosenEmail = "friend@example.com";
            int boxes = MessageBox.Shown.Count;
            Execute(this.vm.ShareEmailCommand);
            Assert.EndsWith("Share this track with friend@example.com?", Last(MessageBox.Shown, boxes));
            Phone.WaitFor(() => { lock (Server.Sync) { return Server.Shares.Any(s => s.Emails.Contains("friend@example.com") && s.Message.Contains(track.Title)); } }, "the track shared by e-mail");

            int searches = MarketplaceSearchTask.Shown.Count;
            Execute(this.vm.BuyCommand);
            // The store search is for the artist and the title, separated by a space.
            Assert.Equal(track.Artist + " " + track.Title, Last(MarketplaceSearchTask.Shown, searches).SearchTerms);
        }

        [Fact]
        public void AnAdShowsAsAnAdWithRatingAndSkipOffAndATapOpensItsLink()
        {
            this.Open(this.station);

            // Skips track after track until the player is on an ad, since the tests below need
            // one.
            while (!TrackTagHelper.GetIsAd(Phone.Player.Track.Tag))
            {
                AudioTrack before = Phone.Player.Track;
                Execute(this.vm.SkipNextCommand);
                Phone.WaitFor(() => Phone.Player.Track != before && Phone.Player.PlayerState == PlayState.Playing, "the next track");
            }

            this.WaitForTrack();
            // While an ad is shown, the forward and rating buttons are turned off.
            Phone.WaitFor(() => Ui.Run(() => this.vm.SelectedTrack.IsAd && !this.vm.EnableForwardButton && !this.vm.EnableRatingButtons), "the ad shown");
            int pages = WebBrowserTask.Shown.Count;
            // For an ad, the information command opens the ad's link in the browser instead of a
            // page.
            Execute(this.Selected.ViewTrackInformationCommand);
            lock (Server.Sync)
            {
                // The ad is found on the service by the playing title, and its click-through URL
                // must be the URI the browser was given.
                Assert.Equal(Server.Music.Ads.First(a => a.Title == Phone.Player.Track.Title).ClickThroughUrl, Last(WebBrowserTask.Shown, pages).Uri.ToString());
            }
        }

        [Fact]
        public void APlaylistLostToTheNetworkOffersARetryThatPlays()
        {
            // Only the opening runs behind Outage. The finally block puts the old proxy back even
            // when Open fails.
            IWebProxy proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new Outage(3, proxy);
            try
            {
                this.Open(this.station);
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }

            // Open's waits have already passed, so playback recovered. Exactly one message was
            // shown: the network error, titled as such.
            Assert.Equal(new[] { "Network error: " + Ixmezo.Resources.AppResources.NowPlaying_NetworkErrorMessage }, AppDriver.Messages);
        }

        [Fact]
        public void TheIdleMessageAfterTheListeningTimeoutThenPlayGoesOn()
        {
            this.Open(this.station);

            // An idle time one minute past the listening timeout triggers the idle message.
            IsolatedStorageService.Instance.Write(DateTime.Now.AddMinutes(-SessionHelper.GetListeningTimeoutMinutes() - 1), "IdleTime.txt");
            Phone.WaitFor(() => AppDriver.Messages.Contains(": " + Ixmezo.Resources.AppResources.App_IdleMessage), "the idle message");
            Phone.WaitFor(() => Phone.IsPlaying(this.station.StationToken), "playing on");
            // After the message, playback goes on and the idle message is no longer due.
            Assert.False(SessionHelper.ShouldShowIdleMessage());
        }

        /// <summary>The network failing for the next playlist requests: they go to a proxy that is not there.</summary>
        private class Outage : IWebProxy
        {
            /// <summary>
            /// The proxy that every request other than a playlist request keeps using.
            /// </summary>
            private readonly IWebProxy proxy;

            /// <summary>
            /// Playlist requests still to fail. It is counted down on each bypass check.
            /// </summary>
            private int failures;

            public Outage(int failures, IWebProxy proxy)
            {
                this.failures = failures;
                this.proxy = proxy;
            }

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                // A playlist request that is not bypassed goes to the local address given here,
                // and it fails.
                return destination.Query.Contains("getPlaylist") ? new Uri("http://localhost:9") : this.proxy.GetProxy(destination);
            }

            public bool IsBypassed(Uri host)
            {
                // The count starts at 3. Decrement returns 2, 1 and 0 for the first three playlist
                // requests, which are not bypassed and fail. The fourth gets -1 and goes direct.
                return host.Query.Contains("getPlaylist") ? System.Threading.Interlocked.Decrement(ref this.failures) < 0 : this.proxy.IsBypassed(host);
            }
        }
    }
}
