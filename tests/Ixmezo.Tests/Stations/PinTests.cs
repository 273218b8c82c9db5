/*
 * Pins a recently played station from the main page, checks that the tile shows its cached art
 * from isolated storage and its name, then launches the tile's link and checks that NowPlaying
 * opens for that station. Dispose deletes every tile except the first, the primary one, so pins do
 * not carry into other tests.
 */
using Ixmezo.Tests.Agent;
using System;
using System.Linq;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Microsoft.Phone.Shell;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    public class PinTests : IDisposable
    {
        public void Dispose()
        {
            foreach (ShellTile tile in ShellTile.ActiveTiles.Skip(1))
            {
                tile.Delete();
            }

            StationsApp.Stop();
        }

        [Fact]
        public void APinnedStationsTileShowsItsArtAndOpensNowPlayingForIt()
        {
            StationsApp.SignIn();
            Station station = StationsApp.Played(Phone.CreateStation("G202"));
            MainViewModel main = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            // Null until the recent list has loaded and holds the played station.
            DisplayedStation shown = StationsApp.Until(() => main.RecentStations == null ? null : main.RecentStations.FirstOrDefault(s => s.StationToken == station.StationToken), "the station's tile");
            // the app caches the art the tile shows, and the pin command can run once it is there
            StationsApp.Until(() => shown.PinStationCommand.CanExecute(null), "the station's art cached");
            Assert.True(Ixmezo.ImageCaching.CachedImageWorker.IsCached(shown.StationModel.ArtUrl));

            StationsApp.Run(() => shown.PinStationCommand);
            // Exactly one tile besides the primary one.
            ShellTile tile = ShellTile.ActiveTiles.Skip(1).Single();
            Assert.StartsWith("isostore:", tile.Shown["BackgroundImage"].ToString());
            Assert.Equal(station.Name, tile.Shown["Title"]);
            // Once pinned, the command can no longer run.
            Assert.False(AppDriver.Ui(() => shown.PinStationCommand.CanExecute(null))); // shows as pinned

            // Launching with the tile's own link acts as a tap on it.
            AppDriver.Start(tile.NavigationUri.OriginalString);
            var query = StationsApp.NowPlaying();
            Assert.Equal(station.StationToken, query["stationToken"]);
            Assert.Equal(station.Name, query["stationName"]);
        }
    }
}
