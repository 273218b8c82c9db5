/*
 * Exercises the playlist path: fetching a station's playlist in callback and task form, building
 * the tagged AudioTrack that GetNextTrack and Fill produce, turning ad metadata into a playable
 * track, track feedback calls, album art caching, and recovery from a stale auth token. Tests that
 * need a now-playing station first write it with WriteStationSessionToIsolatedStorage, because
 * CurrentStation.LoadNowPlayingStation reads it back from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Ixmezo.ImageCaching;
using Microsoft.Phone.BackgroundAudio;
using RadioService;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;
using static Ixmezo.Tests.Radio.RadioClient;

namespace Ixmezo.Tests.Radio
{
    public class PlaylistTests
    {
        [Fact]
        public void PlaylistInBothFormsAndGetNextTrackBuildsTheTaggedTrack()
        {
            Station station = NewStation();

            Assert.Contains(Playlist(station), i => i.IsTrack() && i.AsTrack().AudioUrlMap.High.AudioUrl != null);
            Assert.NotEmpty(Model.StationGetPlaylistAsync(station.StationToken, true).Result);

            SessionManager.Instance.WriteStationSessionToIsolatedStorage(station.StationToken, station.Name, station.ArtUrl, false);
            AudioTrack track = new Playlist().GetNextTrack(CurrentStation.LoadNowPlayingStation(), Model).Result;

            // The tag is a pipe-separated string; the test expects it to carry the station token,
            // the track name and, at index 6, the station name.
            Assert.Equal(station.StationToken, TrackTagHelper.GetStationToken(track.Tag));
            Assert.Equal(track.Title, TrackTagHelper.GetTrackName(track.Tag));
            Assert.Equal(station.Name, track.Tag.Split('|')[6]);
            // The test expects the track's source to be served from localhost.
            Assert.StartsWith("http://localhost", track.Source.ToString());
        }

        [Fact]
        public void AnAdsMetadataMakesItAPlayableTrack()
        {
            Station station = NewStation();
            string adToken = null;
            // Playlists are fetched up to 20 times, stopping at the first one that holds an ad; if
            // none does, adToken stays null.
            for (int i = 0; i < 20 && adToken == null; i++)
            {
                adToken = Playlist(station).Where(t => t.IsAd()).Select(t => t.AsAd().AdToken).FirstOrDefault();
            }

            AdMetadata ad = Model.GetAdMetadata(adToken).Result;
            // The task form and the callback form of the ad metadata call must agree on the title.
            Assert.Equal(ad.Title, Ok<AdMetadata>(cb => Model.AdGetAdMetadata(adToken, cb)).Title);
            var track = new AudioTrack(new Uri("http://audio.example"), "Ad", "Ad", "Ixmezo", null, adToken, EnabledPlayerControls.Pause);
            SessionManager.Instance.WriteStationSessionToIsolatedStorage(station.StationToken, station.Name, station.ArtUrl, false);
            // Low quality is chosen only for this conversion, and Medium is restored right after;
            // the source check below then shows that SetTrackFromAd took the Low URL.
            SessionHelper.Settings.SelectedAudioQuality = AudioQualitySetting.Low;
            track.SetTrackFromAd(ad, CurrentStation.LoadNowPlayingStation());
            SessionHelper.Settings.SelectedAudioQuality = AudioQualitySetting.Medium;

            Assert.True(track.IsAd());
            Assert.Equal(ad.Title, track.Title);
            Assert.Equal(ad.AudioUrlMap.Low.AudioUrl, track.Source.ToString());
            // Field 3 of the ad track's pipe-separated tag must carry the click-through URL.
            Assert.Equal(ad.ClickThroughUrl, track.Tag.Split('|')[3]);
            Assert.Equal(ErrorCode.InvalidAdToken, Refused<AdMetadata>(cb => Model.AdGetAdMetadata("A0", cb)));
        }

        [Fact]
        public void ThumbsTiredBookmarkAndWhyThisTrack()
        {
            Track track = Playlist(NewStation()).First(t => t.IsTrack()).AsTrack();

            // Thumbs up, then thumbs down on the same track: the Single check below expects one
            // feedback record per user, holding the later, negative one.
            Ok(cb => Model.StationAddFeedback(track.TrackToken, true, cb));
            Ok(cb => Model.StationAddFeedback(track.TrackToken, false, cb));
            Ok(cb => Model.UserSleepSong(track.TrackToken, cb));
            Ok(cb => Model.BookmarkAddSongBookmark(track.TrackToken, cb));
            Assert.NotEmpty(Ok<IEnumerable<FocusTrait>>(cb => Model.TrackExplainTrack(track.TrackToken, cb)));
            Assert.False(Server.Feedbacks.Single(f => f.UserId == SessionHelper.UserId).IsPositive);
            Assert.Contains(Server.Sleeps, s => s.UserId == SessionHelper.UserId);
            Assert.Contains(Server.Bookmarks, b => b.UserId == SessionHelper.UserId);
        }

        [Fact]
        public void ArtImageIsCachedWhereTheWorkerSaysAndReadBack()
        {
            string art = Playlist(NewStation()).First(t => t.IsTrack()).AsTrack().AlbumArtUrl;

            // The cache must write the file at the path CachedImageWorker computes for the URL,
            // and the stream read back must start with the image's expected leading bytes.
            Assert.True(CachedImageHelper.CacheImageAsync(art).Result);
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.True(storage.FileExists(CachedImageWorker.GetCachedFilePath(art)));
            }

            using (Stream image = CachedImageHelper.GetCachedImageStream(art))
            {
                Assert.Equal(0x89, image.ReadByte());
                Assert.Equal('P', image.ReadByte());
            }
        }

        [Fact]
        public void AStaleTokenIsRefusedAndFillSignsTheAssociatedDeviceInAgain()
        {
            Station station = NewStation();
            Ok<BaseResponse>(cb => Model.AssociateDevice(Windows.Phone.System.Analytics.HostInformation.PublisherHostId, cb));
            SessionManager.Instance.SetDeviceAssociated(SessionManager.Instance.UserName);
            SessionManager.Instance.WriteStationSessionToIsolatedStorage(station.StationToken, station.Name, station.ArtUrl, false);
            // The session's token is invalidated while the device stays associated on the service
            // and marked locally.
            SessionHelper.InvalidateAuthenticationToken();

            Assert.Equal(ErrorCode.InvalidAuthToken, Refused<IEnumerable<Station>>(cb => Model.UserGetStationList(cb)));
            var playlist = new Playlist();
            // Fill still succeeds after the refusal above, so it is expected to sign the
            // associated device in again before fetching tracks.
            Assert.True(playlist.Fill(CurrentStation.LoadNowPlayingStation(), Model).Result);
            Assert.NotEmpty(playlist.AudioTracks);
            Ok<BaseResponse>(cb => Model.DisassociateDevice(Windows.Phone.System.Analytics.HostInformation.PublisherHostId, cb));
            SessionManager.Instance.SetDeviceNotAssociated();
        }
    }
}
