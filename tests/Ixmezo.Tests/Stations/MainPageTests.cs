using Ixmezo.Tests.Agent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixmezo.Resources;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Microsoft.Xna.Framework.Media;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    public class MainPageTests : IDisposable
    {
        public void Dispose()
        {
            RadioService.Server.WindowsAppStoreVersion = "1.0.0.0";
            // The library is a shared static list, so it is cleared under the same lock used to
            // fill it.
            lock (MediaLibrary.OnPhone)
            {
                MediaLibrary.OnPhone.Clear();
            }

            StationsApp.Stop();
        }

        [Fact]
        public void MainPageShowsRecentStationsGenresLibraryShuffleAndUpdatePrompt()
        {
            RadioService.Server.WindowsAppStoreVersion = "1.0.1.0"; // told at sign-in
            // MinValue makes the update check due at once.
            SessionHelper.Settings.LastUpdateCheckTime = DateTime.MinValue;
            // The prompt as AppDriver records it: title, ": ", body.
            string prompt = AppResources.Main_Update + ": " + AppResources.Main_UpdateAvailable;
            StationsApp.SignIn();
            Station older = Phone.CreateStation("G101");
            Station newer = Phone.CreateStation("G201");
            StationsApp.Played(older);
            // Played last, so newer is expected first among recent stations.
            StationsApp.Played(newer);

            lock (MediaLibrary.OnPhone)
            {
                // One artist with one album and one song, enough for the library section to list
                // it.
                MediaLibrary.OnPhone.Add(new Artist("Ada Quill Trio", new List<Album> { new Album(null) }, new List<string> { "One" }));
            }

            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetTempPath()); // the phone host runs the app in its install folder
            MainViewModel vm = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            // The sections load separately, so the test waits until all four are set.
            StationsApp.Until(() => vm.RecentStations != null && vm.Genres != null && vm.AllLibraryArtists != null && vm.ShuffleStation != null, "the main page loaded");
            Assert.Equal(new[] { newer.Name, older.Name }, AppDriver.Ui(() => vm.RecentStations.Select(s => s.Name).ToArray()));
            Assert.Equal(new[] { "Rock", "Jazz", "Hip Hop" }, AppDriver.Ui(() => vm.Genres.Select(g => g.CategoryName).ToArray()));
            Assert.Equal("Ada Quill Trio", AppDriver.Ui(() => vm.AllLibraryArtists.Single().ToString()));
            Assert.True(AppDriver.Ui(() => vm.ShuffleStation.IsQuickMix));
            // The store version set at the top, with the check time cleared, leads to this prompt.
            StationsApp.Until(() => MessageBox.Shown.Contains(prompt), "the update prompt");
            Assert.Contains(new Uri(AppResources.WindowsStoreIxmezoUrl), Windows.System.Launcher.Launched);

            // a genre station played from the main page opens NowPlaying for a new station of it, which plays
            StationsApp.Run(() => vm.Genres[1].Stations[0].PlayStationCommand);
            // Genres[1] is "Jazz" by the order checked above; playing its first station opens
            // NowPlaying under this name.
            Assert.Equal("Late Night Jazz", StationsApp.NowPlaying()["stationName"]);

            // back on the main page, Stop ends play and the station session
            vm = StationsApp.Go<MainViewModel>("/Views/MainPage.xaml");
            StationsApp.Run(() => vm.StopStationCommand);
            // No track on the player means play has ended.
            Assert.Null(Agent.Phone.Player.Track);
            Assert.True(string.IsNullOrEmpty(SessionHelper.ReadNowPlayingStationId()));
            Assert.Single(MessageBox.Shown, prompt); // once a day
        }

        [Fact]
        public void AStationTheServiceNoLongerHasLeavesTheMainPageWhenOpened()
        {
            // six recent stations and the shuffle one: the main page fetches no full list
            StationsApp.SignIn();
            // Six stations, two for each genre code; Played returns each one as the service holds
            // it.
            Station[] played = new[] { "G101", "G201", "G302", "G101", "G201", "G302" }.Select(g => StationsApp.Played(Phone.CreateStation(g))).ToArray();
            // The quick mix station is recorded as played too, so the main page can take the
            // shuffle station from the recent ones.
            StationsApp.Played(RadioClient.Ok<IEnumerable<Station>>(cb => RadioClient.Model.UserGetStationList(cb)).Single(s => s.IsQuickMix));
            MainViewModel vm = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            StationsApp.Until(() => vm.RecentStations != null && vm.RecentStations.Count == 6 && vm.ShuffleStation != null, "the main page loaded");
            AllStationsViewModel all = StationsApp.Go<AllStationsViewModel>("/Views/AllStations.xaml");
            // Opening AllStations loads the list the phone then shows.
            StationsApp.Until(() => all.Stations, "the stations");

            // deleted elsewhere, then opened from the list the phone still shows
            Station gone = played[0];
            // The delete goes straight to the service, so the app's lists still hold the station.
            RadioClient.Ok<BaseResponse>(cb => RadioClient.Model.DeleteStation(gone.StationToken, cb));
            AppDriver.Ui(() => Ixmezo.App.RootFrame.Navigate(Views.NowPlaying.Path(gone.StationToken, gone.Name)));
            // The error is recognised by its ending, since the title before ": " is not checked.
            StationsApp.Until(() => AppDriver.Messages.Exists(m => m.EndsWith(": " + AppResources.Error_1006)), "the station's error told");
            // After the error the app must land back on MainPage.
            StationsApp.Shown("MainPage");
            Assert.Null(System.Windows.Threading.Dispatcher.UnhandledException);
        }

        [Fact]
        public void AStoreVersionWithMorePartsThanTheAppsLeavesTheMainPageUp()
        {
            RadioService.Server.WindowsAppStoreVersion = "1.0.0.0.1"; // told at sign-in
            StationsApp.SignIn();
            // A five-part version must still let the main page finish loading, and no exception
            // may reach the dispatcher.
            MainViewModel vm = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            StationsApp.Until(() => vm.Genres != null, "the main page loaded");
            Assert.Null(System.Windows.Threading.Dispatcher.UnhandledException);
        }
    }
}
