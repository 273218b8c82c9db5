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
            SessionHelper.Settings.LastUpdateCheckTime = DateTime.MinValue;
            string prompt = AppResources.Main_Update + ": " + AppResources.Main_UpdateAvailable;
            StationsApp.SignIn();
            Station older = Phone.CreateStation("G101");
            Station newer = Phone.CreateStation("G201");
            StationsApp.Played(older);
            StationsApp.Played(newer);

            lock (MediaLibrary.OnPhone)
            {
                MediaLibrary.OnPhone.Add(new Artist("Ada Quill Trio", new List<Album> { new Album(null) }, new List<string> { "One" }));
            }

            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetTempPath()); // the phone host runs the app in its install folder
            MainViewModel vm = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            StationsApp.Until(() => vm.RecentStations != null && vm.Genres != null && vm.AllLibraryArtists != null && vm.ShuffleStation != null, "the main page loaded");
            Assert.Equal(new[] { newer.Name, older.Name }, AppDriver.Ui(() => vm.RecentStations.Select(s => s.Name).ToArray()));
            Assert.Equal(new[] { "Rock", "Jazz", "Hip Hop" }, AppDriver.Ui(() => vm.Genres.Select(g => g.CategoryName).ToArray()));
            Assert.Equal("Ada Quill Trio", AppDriver.Ui(() => vm.AllLibraryArtists.Single().ToString()));
            Assert.True(AppDriver.Ui(() => vm.ShuffleStation.IsQuickMix));
            StationsApp.Until(() => MessageBox.Shown.Contains(prompt), "the update prompt");
            Assert.Contains(new Uri(AppResources.WindowsStoreIxmezoUrl), Windows.System.Launcher.Launched);

            // a genre station played from the main page opens NowPlaying for a new station of it, which plays
            StationsApp.Run(() => vm.Genres[1].Stations[0].PlayStationCommand);
            Assert.Equal("Late Night Jazz", StationsApp.NowPlaying()["stationName"]);

            // back on the main page, Stop ends play and the station session
            vm = StationsApp.Go<MainViewModel>("/Views/MainPage.xaml");
            StationsApp.Run(() => vm.StopStationCommand);
            Assert.Null(Agent.Phone.Player.Track);
            Assert.True(string.IsNullOrEmpty(SessionHelper.ReadNowPlayingStationId()));
            Assert.Single(MessageBox.Shown, prompt); // once a day
        }
    }
}
