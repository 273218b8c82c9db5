/*
 * Runs the all-stations page end to end against the test radio service, through the StationsApp
 * helpers. The test signs in, creates three stations, records one as played and starts another on
 * the phone player, then opens the main page and navigates to AllStations. It checks the default
 * date order and the now-playing mark, switches to letter groups, and then pins and deletes a
 * station. Dispose calls StationsApp.Stop after each test, so play and the app end even when an
 * assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Microsoft.Phone.Shell;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    public class AllStationsTests : IDisposable
    {
        public void Dispose()
        {
            StationsApp.Stop();
        }

        [Fact]
        public void AllStationsSortsByDateOrNameMarksThePlayingOneAndDeletesAPinnedOne()
        {
            StationsApp.SignIn();
            Station garage = Phone.CreateStation("G101");
            Station lyrical = Phone.CreateStation("G302");
            Station jazz = Phone.CreateStation("G201");
            StationsApp.Played(lyrical);
            Phone.StartStation(jazz.StationToken, jazz.Name, jazz.ArtUrl);
            // The list can mark a station as now playing only once the phone player reports it, so
            // the test waits on the player before opening any page.
            Phone.WaitFor(() => Phone.IsPlaying(jazz.StationToken), "the station playing");

            StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            AllStationsViewModel vm = StationsApp.Go<AllStationsViewModel>("/Views/AllStations.xaml");
            // ToList snapshots the date-ordered list, because the sort command below replaces
            // Stations with letter groups.
            var byDate = StationsApp.Until(() => vm.Stations as IEnumerable<DisplayedStation>, "the stations").ToList();
            // Newest first: jazz was created last and garage first.
            Assert.Equal(new[] { jazz.Name, lyrical.Name, garage.Name }, byDate.Select(s => s.Name));
            Assert.Equal(new[] { true, false, false }, byDate.Select(s => s.IsNowPlaying));

            StationsApp.Run(() => vm.ChangeSortOrderCommand);
            // Letter groups with no stations are dropped, and each remaining group is flattened to
            // "key: name, name", so only the two non-empty groups appear, in key order.
            Assert.Equal(new[] { "g: " + garage.Name, "l: " + jazz.Name + ", " + lyrical.Name }, AppDriver.Ui(() =>
                ((List<AlphaKeyGroup<DisplayedStation>>)vm.Stations).Where(g => g.Any()).Select(g => g.Key + ": " + string.Join(", ", g.Select(s => s.Name))).ToArray()));

            // a pinned station deleted after its confirm box: gone from the list, the service, the recent stations and Start
            DisplayedStation doomed = byDate[1];
            // Result blocks on the async cache call; the pin command can run only once the
            // station's art is cached.
            Assert.True(RalroZa.Helpers.CachedImageHelper.CacheImageAsync(doomed.StationModel.ArtUrl).Result); // the art the list shows
            StationsApp.Run(() => doomed.PinStationCommand);
            // The primary app tile plus the new pin.
            Assert.Equal(2, ShellTile.ActiveTiles.Count());
            StationsApp.Run(() => doomed.DeleteStationCommand);
            // Stations now holds letter groups, so the wait flattens them before looking for the
            // station.
            StationsApp.Until(() => !vm.Stations.Cast<AlphaKeyGroup<DisplayedStation>>().SelectMany(g => g).Contains(doomed), "the station gone");
            // byDate[1] is lyrical, so the confirm box must name lyrical; AppDriver records each
            // box as title, ": ", body.
            Assert.Contains(AppResources.Station_DeletePromptTitle + ": " + string.Format(AppResources.Station_DeletePromptBody, lyrical.Name), AppDriver.Messages);
            Assert.DoesNotContain(lyrical.StationToken, RadioClient.Ok<IEnumerable<Station>>(cb => RadioClient.Model.UserGetStationList(cb)).Select(s => s.StationToken));
            // The recent list on the service is polled until it drops the station.
            Phone.WaitFor(() => !RadioClient.Ok<IEnumerable<Station>>(cb => RadioClient.Model.UserGetRecentStations(SessionHelper.UserId, cb)).Any(s => s.StationToken == lyrical.StationToken), "the recent station gone");
            Assert.Single(ShellTile.ActiveTiles);
        }
    }
}
