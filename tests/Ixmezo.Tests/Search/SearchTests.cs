/*
 * Drives the app's search flows through StationsApp and AppDriver against the replacement service:
 * suggestions while typing, the search page's results and play commands, adding variety to a
 * playing station, and protocol links mapped to a search. Tests sign in, start a page, act on its
 * view model and read what plays from Server. Dispose stops the app after each test, since xUnit
 * makes one class instance per test.
 */
using Ixmezo.Tests.Agent;
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Ixmezo.Resources;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Stations;
using Ixmezo.ViewModels;
using RadioService;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Searches
{
    public class SearchTests : IDisposable
    {
        public void Dispose()
        {
            StationsApp.Stop();
        }

        /// <summary>
        /// Formats each row as its name and kind in parentheses, with "(none)" for the no-results
        /// indicator, and hands the formatter to StationsApp.Expect; null results give null.
        /// </summary>
        private static void Rows(SearchViewModel vm, params string[] expected)
        {
            StationsApp.Expect(expected, () => vm.MusicSearchResults == null ? null
                : vm.MusicSearchResults.Select(r => r.IsNoResultsIndicator ? "(none)" : r.Name + " (" + r.Type + ")").ToArray());
        }

        /// <summary>
        /// Describes the station now playing as its name plus its seeds, for example "Swing Jazz
        /// from G202", reading the service's stations under the Server.Sync lock.
        /// </summary>
        private static string NowPlayingStation()
        {
            string token = StationsApp.NowPlaying()["stationToken"];
            lock (Server.Sync)
            {
                return Server.Stations[token].Name + " from " + string.Join(",", Server.Stations[token].Seeds);
            }
        }

        [Fact]
        public void TypingShowsSuggestionsWithTheirKindPickingOneStartsItsStationAndShowResultsOpensSearch()
        {
            StationsApp.SignIn();
            MainViewModel main = StationsApp.Start<MainViewModel>("/Views/MainPage.xaml");
            // the page's load builds the all-stations model, whose start clears the suggestions: the user types once it is done
            StationsApp.Until(() => Ixmezo.App.AllStationsVm != null && !main.IsLoading, "the main page loaded");
            AppDriver.Ui(() => main.SearchText = "Copper");
            StationsApp.Expect(new[] { "Copper Valley (Artist)", "River Of Copper (by Copper Valley)" }, () => main.TopSearchResults.Select(r => r.Name + " (" + r.Type + ")").ToArray());
            StationsApp.Run(() => main.TopSearchResults[0].PlayDisplayedStationCommand);
            // Playing the artist suggestion is expected to start a station named after the artist
            // and seeded with R2.
            Assert.Equal("Copper Valley Radio from R2", NowPlayingStation());

            GenreDetailViewModel genre = StationsApp.Go<GenreDetailViewModel>("/Views/GenreDetail.xaml?categoryName=Jazz");
            AppDriver.Ui(() => genre.SearchText = "Swing");
            // The genre station's kind already carries parentheses, so its formatted row reads
            // with double parentheses.
            StationsApp.Expect(new[] { "Swing Street (by The Blue Hour Band)", "Swing Jazz ((Genre Station))" }, () => genre.TopSearchResults.Select(r => r.Name + " (" + r.Type + ")").ToArray());
            StationsApp.Run(() => genre.ShowResultsCommand);
            // ShowResults must open the search page with the typed text in its searchText
            // parameter.
            Assert.Equal("Swing", StationsApp.Shown("Search")["searchText"]);

            main = StationsApp.Go<MainViewModel>("/Views/MainPage.xaml");
            // Text containing an ampersand must reach the search page intact.
            AppDriver.Ui(() => main.SearchText = "Dust & Diesel");
            StationsApp.Run(() => main.ShowResultsCommand);
            Assert.Equal("Dust & Diesel", StationsApp.Shown("Search")["searchText"]);
        }

        [Fact]
        public void SearchShowsResultsByScoreOrNoneAndPlaysThePickedOneOrTheFirst()
        {
            StationsApp.SignIn();
            // A term with no match must show the single no-results row.
            SearchViewModel vm = StationsApp.Start<SearchViewModel>("/Views/Search.xaml?searchText=zzz");
            Rows(vm, "(none)");
            AppDriver.Ui(() => vm.SearchText = "Swing");
            StationsApp.Run(() => vm.ShowResultsCommand);
            // On the search page the kinds read "By …" and "Genre", unlike the suggestion rows
            // above.
            Rows(vm, "Swing Street (By The Blue Hour Band)", "Swing Jazz (Genre)");
            Assert.False(AppDriver.Ui(() => vm.IsError));
            StationsApp.Run(() => vm.MusicSearchResults[1].PlayDisplayedStationCommand);
            Assert.Equal("Swing Jazz from G202", NowPlayingStation());

            // With navigateToFirstResult set, the page plays the first result by itself: the Swing
            // Street station seeded with S12.
            StationsApp.Start<SearchViewModel>(Views.Search.Path("swing", navigateToFirstResult: true).OriginalString);
            Assert.Equal("Swing Street Radio from S12", NowPlayingStation());
        }

        [Fact]
        public void AddVarietyAddsThePickedMusicToTheStation()
        {
            StationsApp.SignIn();
            Station station = Phone.CreateStation("G101");
            NowPlayingViewModel playing = StationsApp.Start<NowPlayingViewModel>(Views.NowPlaying.Path(station.StationToken, station.Name).OriginalString);
            // Waits until the page's station is the one created, so the settings command acts on
            // it.
            StationsApp.Until(() => playing.Station != null && playing.Station.StationToken == station.StationToken, "the station loaded");
            StationsApp.Run(() => playing.StationSettingsCommand);
            AddVarietyViewModel vm = StationsApp.Until(() => StationsApp.Vm<AddVarietyViewModel>(), "the add variety page");
            AppDriver.Ui(() => vm.SearchText = "Milo");
            StationsApp.Run(() => vm.ShowResultsCommand);
            Rows(vm, "Milo Brass (Artist)");
            // Records the name of the thread that raises each IsAdding change, checked once adding
            // is done.
            var threads = new System.Collections.Concurrent.ConcurrentQueue<string>();
            vm.PropertyChanged += (sender, e) => { if (e.PropertyName == "IsAdding") threads.Enqueue(System.Threading.Thread.CurrentThread.Name); };
            StationsApp.Run(() => vm.MusicSearchResults[0].AddVarietyCommand);
            StationsApp.Until(() => AppDriver.Messages.Contains(": " + AppResources.AddVariety_VarietyAdded), "the confirmation");
            StationsApp.Until(() => !vm.IsAdding, "the adding done");
            Assert.Equal(new[] { "UI", "UI" }, threads); // the flag is bound: set and cleared on the UI thread
            lock (Server.Sync)
            {
                // The picked artist, R5, must follow the genre seed the station was created from.
                Assert.Equal(new[] { "G101", "R5" }, Server.Stations[station.StationToken].Seeds);
            }
        }

        [Fact]
        public void ProtocolLinksOpenSearchForTheirTermWhichPlaysTheMatchingArtist()
        {
            // the schemes that the manifest declares start the app with these links
            XDocument manifest = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            // The manifest must declare both schemes, in this order.
            Assert.Equal(new[] { "ixmezo", "music" }, manifest.Descendants("Protocol").Select(p => (string)p.Attribute("Name")));
            StationsApp.SignIn();
            // A lower-case term in a link with a trailing /play path still plays the Milo Brass
            // station.
            StationsApp.Start<SearchViewModel>("/Protocol?encodedLaunchUri=" + WebUtility.UrlEncode("ixmezo://milo brass/play"));
            Assert.Equal("Milo Brass Radio from R5", NowPlayingStation());
            StationsApp.Start<SearchViewModel>("/Protocol?encodedLaunchUri=" + WebUtility.UrlEncode("music://Dee Northside/"));
            Assert.Equal("Dee Northside Radio from R9", NowPlayingStation());
            var noSlash = new Uri("/Protocol?encodedLaunchUri=" + WebUtility.UrlEncode("ixmezo://milo brass"), UriKind.Relative);
            // Without a trailing slash, the mapper still builds the search path for the term with
            // navigateToFirstResult set.
            Assert.Equal(Views.Search.Path("milo brass", true), new AssociationUriMapper().MapUri(noSlash));
            var other = new Uri("/Views/AllStations.xaml", UriKind.Relative);
            // URIs other than protocol links come back as the same instance.
            Assert.Same(other, new AssociationUriMapper().MapUri(other));
        }
    }
}
