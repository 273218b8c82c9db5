/*
 * Covers two station flows: playing a station from a genre's detail page, and editing and playing
 * the shuffle set. The genre test picks "Hip Hop", plays the second of its two stations, and
 * checks the listener's station list on the service. The shuffle test unchecks one of two checked
 * stations, saves, reads the saved QuickMix from the test server, and plays the shuffle station.
 * Dispose stops the app after each test.
 */
using Ixmezo.Tests.Agent;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    public class GenreAndShuffleTests : IDisposable
    {
        public void Dispose()
        {
            StationsApp.Stop();
        }

        [Fact]
        public void AGenresStationPlayedFromGenreDetailBecomesTheListenersStation()
        {
            StationsApp.SignIn();
            MainViewModel genres = StationsApp.Start<MainViewModel>("/Views/Genre.xaml");
            StationsApp.Until(() => genres.Genres, "the genres");
            StationsApp.Run(() => genres.Genres.Single(g => g.CategoryName == "Hip Hop").ViewGenreCommand);
            // The detail page arrives by navigation, so the test polls the frame until its page
            // carries a GenreDetailViewModel.
            GenreDetailViewModel vm = StationsApp.Until(() => StationsApp.Vm<GenreDetailViewModel>(), "the genre's page");
            // The lambda returns null until exactly two stations have loaded, which keeps Until
            // polling; then the names are compared in order.
            Assert.Equal(new[] { "Block Party Hip Hop", "Lyrical Hip Hop" }, StationsApp.Until(() => vm.Stations.Count == 2 ? vm.Stations.Select(s => s.Name).ToArray() : null, "its stations"));
            StationsApp.Run(() => vm.Stations[1].PlayStationCommand);
            // NowPlaying waits for the page and for the player to play the token in its query.
            string token = StationsApp.NowPlaying()["stationToken"];
            // Single fails if the played token is missing from the listener's list or appears
            // twice.
            Assert.Equal("Lyrical Hip Hop", RadioClient.Ok<IEnumerable<Station>>(cb => RadioClient.Model.UserGetStationList(cb)).Single(s => s.StationToken == token).Name);
        }

        [Fact]
        public void ShuffleSettingsSaveTheCheckedStationsAndTheShuffleStationPlays()
        {
            string email = AppDriver.SignIn();
            SessionHelper.Settings.ShuffleStations = null; // no shuffle set saved on the phone yet
            Station rock = Phone.CreateStation("G101");
            Station jazz = Phone.CreateStation("G201");
            MainViewModel main = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            // The editor is opened only once the main page has its shuffle station.
            StationsApp.Until(() => main.ShuffleStation, "the shuffle station");
            StationsApp.Run(() => main.EditQuickMixCommand);
            SettingsShuffleViewModel vm = StationsApp.Until(() => StationsApp.Vm<SettingsShuffleViewModel>(), "the shuffle settings");
            // One category for each created station's genre.
            StationsApp.Until(() => vm.Categories.Count == 2, "the stations by category");
            Assert.Equal(new[] { "Jazz: " + jazz.Name + " True", "Rock: " + rock.Name + " True" }, AppDriver.Ui(() =>
                vm.Categories.SelectMany(c => c.Stations.Select(s => c.CategoryName + ": " + s.Name + " " + s.IsChecked)).ToArray()));

            // The view model is bound to the UI, so its checkbox is changed on the UI thread.
            AppDriver.Ui(() => vm.Categories.Single(c => c.CategoryName == "Jazz").Stations[0].IsChecked = false);
            StationsApp.Run(() => vm.SaveCommand);
            // Saving returns to the main page, so main is read again from the frame.
            main = StationsApp.Until(() => StationsApp.Vm<MainViewModel>(), "back on the main page");
            // Server.Users is shared with the service's threads, so it is read under Server.Sync.
            lock (Server.Sync)
            {
                // With jazz unchecked, only rock is left in the saved QuickMix.
                Assert.Equal(new[] { rock.StationToken }, Server.Users[email].QuickMix);
            }

            StationsApp.Run(() => main.PlayShuffleCommand);
            Assert.Equal(AppDriver.Ui(() => main.ShuffleStation.StationToken), StationsApp.NowPlaying()["stationToken"]);
        }
    }
}
