/*
 * Exercises station calls against the replacement service: genre categories, the station list in
 * date and name order, and creating stations from genre, track and station tokens. It also covers
 * adding variety, deleting, music search and autocomplete, the explicit filter, quick mix,
 * sharing, and the recent stations kept on the device. Most tests start from SignIn or NewStation,
 * so each runs under a fresh account, and some check results by reading the service's state in
 * Server directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RadioService;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;
using static Ixmezo.Tests.Radio.RadioClient;

namespace Ixmezo.Tests.Radio
{
    public class StationTests
    {
        [Fact]
        public void GenreCategoriesComeWithTheirStations()
        {
            SignIn();
            List<Category> categories = Ok<IEnumerable<Category>>(cb => Model.StationGetGenreStations(cb)).ToList();

            Assert.NotEmpty(categories);
            Assert.All(categories, c => Assert.False(string.IsNullOrEmpty(c.CategoryName)));
            // Concatenating the three fields makes this pass when any one of them is non-empty,
            // since null concatenates as an empty string.
            Assert.All(categories.SelectMany(c => c.Stations), s => Assert.False(string.IsNullOrEmpty(s.StationToken + s.Name + s.ArtUrl)));
        }

        [Fact]
        public void StationListInBothOrdersAndOneStationByItsToken()
        {
            SignIn();
            // Two stations are created from the first two genre stations, in that order.
            List<Station> created = GenreStations().Take(2)
                .Select(g => Ok<Station>(cb => Model.StationCreateStationUsingMusicToken(g.StationToken, cb))).ToList();

            // Quick mix entries are filtered out so that only the created stations are compared.
            List<Station> byDate = Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb)).Where(s => !s.IsQuickMix).ToList();
            List<Station> byName = Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb, "stationName", "asc")).Where(s => !s.IsQuickMix).ToList();

            // With no sort arguments the list is expected newest first, so the created order
            // reversed must match it.
            Assert.Equal(created.Select(s => s.StationToken).Reverse(), byDate.Select(s => s.StationToken));
            // The name-ordered list must equal the date-ordered names sorted ascending without
            // regard to case.
            Assert.Equal(byDate.Select(s => s.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), byName.Select(s => s.Name));
            Assert.Equal(created[0].Name, Ok<Station>(cb => Model.StationGetStation(created[0].StationToken, cb)).Name);
            Assert.Equal(ErrorCode.StationDoesNotExist, Refused<Station>(cb => Model.StationGetStation("S0", cb)));
        }

        [Fact]
        public void ALongStationListArrivesWhole()
        {
            SignIn();
            string genre = GenreStations().First().StationToken;
            for (int i = 0; i < 20; i++)
            {
                Ok<Station>(cb => Model.StationCreateStationUsingMusicToken(genre, cb));
            }

            // A fresh account with 20 created stations is expected to list 21, one beyond those
            // created, all in a single answer.
            Assert.Equal(21, Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb)).Count());
        }

        [Fact]
        public void CreateStationsThreeWaysAddVarietyAndDelete()
        {
            Station genre = NewStation();
            Track track = Playlist(genre).First(t => t.IsTrack()).AsTrack();

            // From one track token, "artist" names the new station after the artist and "song"
            // after the song, while the copy keeps the genre station's name.
            Station byArtist = Ok<Station>(cb => Model.StationCreateStationUsingTrackToken(track.TrackToken, "artist", cb));
            Station bySong = Ok<Station>(cb => Model.StationCreateStationUsingTrackToken(track.TrackToken, "song", cb));
            Station copy = Ok<Station>(cb => Model.StationCreateStationWithStationToken(genre.StationToken, cb));
            Assert.Contains(track.ArtistName, byArtist.Name);
            Assert.Contains(track.SongName, bySong.Name);
            Assert.Equal(genre.Name, copy.Name);

            // MusicSearch answers with an error, the response and the searched term; the term is
            // dropped so the call fits Ok's two-argument callback.
            string artist = Ok<MusicSearchResponse>(cb => Model.MusicSearch(track.ArtistName, (e, r, term) => cb(e, r))).Result.Artists[0].MusicToken;
            Assert.Equal("ok", Ok<StationAddMusicResponse>(cb => Model.StationAddMusic(copy.StationToken, artist, cb)).Status);
            Assert.Contains(artist, Server.Stations[copy.StationToken].Seeds);
            Assert.Equal("ok", Ok<BaseResponse>(cb => Model.DeleteStation(bySong.StationToken, cb)).Status);
            List<string> left = Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb)).Select(s => s.StationToken).ToList();
            Assert.Contains(copy.StationToken, left);
            // After the delete, the copy is still listed and the song station is gone.
            Assert.DoesNotContain(bySong.StationToken, left);
        }

        [Fact]
        public void MusicSearchFindsTheArtistAndShowsResultsByScore()
        {
            Track track = Playlist(NewStation()).First(t => t.IsTrack()).AsTrack();
            string searched = null;
            // The callback's third argument is captured to check that the term echoed back is the
            // one searched.
            MusicSearchResponse response = Ok<MusicSearchResponse>(cb => Model.MusicSearch(track.ArtistName, (e, r, term) => { searched = term; cb(e, r); }));
            IList<SearchResult> shown = response.Result.ToDisplayedSearchResults();

            Assert.Equal(track.ArtistName, searched);
            Assert.Contains(shown, r => r.Type == "Artist" && r.Name == track.ArtistName);
            Assert.Equal(shown.Select(r => r.Score).OrderByDescending(x => x), shown.Select(r => r.Score));
        }

        [Fact]
        public void AutocompleteSuggestsAndIsSuppressedWhileOneRequestRuns()
        {
            Track track = Playlist(NewStation()).First(t => t.IsTrack()).AsTrack();
            // The first three letters of the artist name serve as a partial term.
            string term = track.ArtistName.Substring(0, 3);
            string url = SessionManager.Instance.PartnerUrls.AutoComplete;

            string[] lines = Ok<string[]>(cb => Model.AutoComplete(url, term, cb, null));
            Assert.Equal(term, lines[0]);
            // The first returned line echoes the term; each later line is tab-separated, with the
            // suggested name in its second field.
            Assert.Contains(lines.Skip(1), l => l.Split('\t')[1] == track.ArtistName);

            var suppressed = new TaskCompletionSource<bool>();
            Model.AutoComplete(url, term, (e, r) => { }, null);
            // The first request is left running; the second, made straight after, must call its
            // suppression action rather than its result callback, which would set false. Reading
            // Result blocks until either one fires.
            Model.AutoComplete(url, term, (e, r) => suppressed.TrySetResult(false), () => suppressed.TrySetResult(true));
            Assert.True(suppressed.Task.Result);
        }

        [Fact]
        public void ExplicitFilterReadAndSetShuffleSetAndShare()
        {
            Station station = NewStation();

            // Setting true, then false, and reading back each time shows that the call changes the
            // stored value in both directions.
            foreach (bool filter in new[] { true, false })
            {
                Assert.Equal("ok", Ok<UserSetExplicitContentFilterResponse>(cb => Model.UserSetExplicitContentFilter(filter, cb)).Status);
                Assert.Equal(filter, Ok<UserGetExplicitContentFilterResponse>(cb => Model.UserGetExplicitContentFilter(cb)).Result.IsExplicitContentFilterEnabled);
            }

            Assert.Equal("ok", Ok<UserSetQuickMixResponse>(cb => Model.UserSetQuickMix(new Collection<string> { station.StationToken }, cb)).Status);
            Assert.Equal(new[] { station.StationToken }, Server.Users[SessionManager.Instance.UserName].QuickMix);
            Assert.Equal("ok", Ok<StationShareStationResponse>(cb => Model.StationShareStation(station.Id, new[] { "friend@example.com" }, "Listen", cb)).Status);
            Assert.Equal(new[] { "friend@example.com" }, Server.Shares.Single(s => s.UserId == SessionHelper.UserId).Emails);
        }

        [Fact]
        public void RecentStationsAreKeptOnTheDevice()
        {
            // A random user key makes the recent list start empty.
            string user = Guid.NewGuid().ToString("N");
            Station one = new Station { StationToken = "S1", Name = "One" }, two = new Station { StationToken = "S2", Name = "Two" };

            // Station one is added twice; the expected list holds it once and keeps it ahead of
            // two, so a repeat does not move it.
            foreach (Station station in new[] { one, two, one })
            {
                Ok(cb => Model.UserAddRecentStation(user, station, cb));
            }

            Assert.Equal(new[] { "S1", "S2" }, Ok<IEnumerable<Station>>(cb => Model.UserGetRecentStations(user, cb)).Select(s => s.StationToken));
            Ok(cb => Model.UserDeleteRecentStation(user, "S1", cb));
            Assert.Equal(new[] { "S2" }, Ok<IEnumerable<Station>>(cb => Model.UserGetRecentStations(user, cb)).Select(s => s.StationToken));
        }

        /// <summary>
        /// Flattens every genre category's stations into one sequence, in category order.
        /// </summary>
        internal static IEnumerable<CategoryStation> GenreStations()
        {
            return Ok<IEnumerable<Category>>(cb => Model.StationGetGenreStations(cb)).SelectMany(c => c.Stations);
        }
    }
}
