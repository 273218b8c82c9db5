/*
 * Runs when the background audio player enters the playing state. It optionally holds playback
 * while the user login is checked, records the now-playing entry, and then takes one of two paths.
 * With no station set it rebuilds the playlist and starts a new track. Otherwise it stores track
 * history and refreshes the start tiles and the lock screen. Shared state lives in the injected
 * station, playlist holder and player-state objects, and in static SessionHelper flags. Tile and
 * lock-screen work is marshalled onto the UI dispatcher, and album art is cached before the tiles
 * are built.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Threading.Tasks;
using Microsoft.AppStudio.Phone.Extensions;
using Microsoft.Devices;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using RalroZa;
using RalroZa.Extensions;
using RalroZa.Helpers;
using RalroZa.Models;
using Ixmezo.ImageCaching;
using Ixmezo.LockScreenAgent;
using Ixmezo.Tiles;
using Ixmezo.Analytics;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    /// <summary>
    /// Playing-state action that keeps the collaborators handed to its constructor; none of them
    /// are checked for null.
    /// </summary>
    public class PlayingAction : BaseStateAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;
        private readonly AudioPlayerState state;

        public PlayingAction(CurrentStation currentStation, PlaylistHolder listHolder, IIxmezoModel model, AudioPlayerState state)
        {
            this.state = state;
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        public override async Task Execute(BackgroundAudioPlayer player, AudioTrack track)
        {
            // A requested pause holds playback while login and history work run; the matching
            // check at the end of Execute resumes it.
            if (SessionHelper.ShouldPause)
            {
                player.Pause();
            }

            // Set on every entry into the playing state, whatever happens below.
            SessionHelper.PlayOnError = true;
            var shouldClearPlaylist = SessionHelper.ShouldClearPlaylist();
            //Reset _shouldClearPlaylist once used
            if (shouldClearPlaylist)
            {
                SessionHelper.ClearShouldClearPlaylist();
            }

            if (track != null)
            {
                // Publishes a now-playing entry with no artwork straight away;
                // UpdateNowPlayingArtwork may later replace it with one that carries an image.
                MediaHistory.Instance.NowPlaying = GetHistoryItem(track.Title, currentStation.StationId, null);
            }

            // If login fails, everything below is skipped, including saving the player state; the
            // final resume check still runs.
            bool loggedIn = await SessionHelper.EnsureUserLoggedIn(model);
            if (loggedIn)
            {
                // An empty station has nothing to append to, so the playlist is rebuilt from
                // scratch and a new track started instead.
                if (currentStation.IsEmpty)
                {
                    await PlayNextTrack(player, track);
                }
                else
                {
                    if (track != null && !track.IsSpecialIxmezoTrack())
                    {
                        AppendTrackToHistory(track);
                    }

                    // With an empty playlist, tiles and lock screen are left as they are, but
                    // history was already appended above.
                    if (listHolder.Playlist.AudioTracks.Count > 0)
                    {
                        // Ads and null tracks skip the tile refresh and only touch the lock
                        // screen.
                        if (track != null && !track.IsAd())
                        {
                            await UpdateTiles(track);
                            await UpdateLockScreen(track);
                        }
                        else
                        {
                            await UpdateLockScreen(track);

                            // Runs again after the call above, but AppendTrackToHistory skips a track
                            // whose Tag matches the newest stored entry, so no duplicate is added.
                            if (track != null && !track.IsSpecialIxmezoTrack())
                            {
                                AppendTrackToHistory(track);
                            }
                        }
                    }
                }

                // Reached only after a successful login, so the error flag from an earlier state
                // is cleared and persisted.
                state.PreviousStateErrored = false;
                state.SaveAudioPlayerState();
            }

            if (SessionHelper.ShouldPause)
            {
                // Resumes the player and clears the flag so the next entry does not pause again.
                player.Play();
                SessionHelper.ShouldPause = false;
            }
        }

        /// <summary>
        /// Picks artwork for the media history entry: the cached album art if it exists and is no
        /// larger than MaxImageSize, otherwise the bundled NoArtMedium image. Every exception is
        /// swallowed so artwork problems never stop playback.
        /// </summary>
        private void UpdateNowPlayingArtwork(AudioTrack track)
        {
            try
            {
                if (track != null && track.AlbumArt != null)
                {
                    using (Stream cachedArtStream = RalroZa.Helpers.CachedImageHelper.GetCachedImageStream(track.AlbumArt.AbsoluteUri))
                    {
                        // This seems to fail a lot on the emulator with "insufficient disk space" exceptions,
                        // no idea if its related but it shouldn't stop playback. GetHistoryItem can
                        // also fail when closing the app because the Background Worker would sometimes have
                        // its streams closed before the method uses them.
                        MediaHistoryItem item = null;
                        Stream defaultArtworkStream = null;
                        // For example, a cached image longer than MaxImageSize falls through to
                        // the default artwork, just like a missing cache entry.
                        if ((cachedArtStream != null) && (cachedArtStream.Length <= MediaHistoryItem.MaxImageSize))
                        {
                            item = GetHistoryItem(track.Title, currentStation.StationId, cachedArtStream);
                        }
                        else
                        {
                            //Use default artwork
                            var defaultArtworkStreamResource = Application.GetResourceStream(new Uri(@"Assets/Tiles/NoArtMedium.png", UriKind.Relative));
                            defaultArtworkStream = defaultArtworkStreamResource.Stream;

                            item = GetHistoryItem(track.Title, currentStation.StationId, defaultArtworkStreamResource.Stream);
                        }

                        try
                        {
                            MediaHistory.Instance.NowPlaying = item;
                        }
                        catch (Exception)
                        {
                        }

                        // Streams are closed only after NowPlaying has been assigned from them;
                        // cachedArtStream is also disposed by the enclosing using.
                        if (cachedArtStream != null)
                        {
                            cachedArtStream.Close();
                        }

                        if (defaultArtworkStream != null)
                        {
                            defaultArtworkStream.Close();
                        }
                    }
                }
                else
                {
                    // Without album art, a track still gets the default image; a null track leaves
                    // NowPlaying untouched.
                    if (track != null)
                    {
                        //Use default artwork
                        var defaultArtworkStreamResource = Application.GetResourceStream(new Uri(@"Assets/Tiles/NoArtMedium.png", UriKind.Relative));

                        MediaHistoryItem item = GetHistoryItem(track.Title, currentStation.StationId, defaultArtworkStreamResource.Stream);

                        try
                        {
                            MediaHistory.Instance.NowPlaying = item;
                        }
                        catch (Exception)
                        {
                        }

                        defaultArtworkStreamResource.Stream.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drops both the in-memory playlist and the stored playlists before asking for the next
        /// track, so the track comes from a fresh list for currentStation. It is then assigned to
        /// the player and started.
        /// </summary>
        private async Task PlayNextTrack(BackgroundAudioPlayer player, AudioTrack track)
        {
            listHolder.Playlist.Clear();
            SessionHelper.DeletePreviousPlaylists();
            var newTrack = await listHolder.Playlist.GetNextTrack(currentStation, model, false);

            player.Track = newTrack;
            player.PlayTrack();
        }

        /// <summary>
        /// Builds three images: a medium front, a pinned-medium back from the station art, and a
        /// wide image. It then updates two tiles from one FlipTileData.
        /// </summary>
        private void SetTileImages(string stationId, string stationName,
            string cachedStationArtUrl, AudioTrack currentTrack)
        {
            // Tracks with no album, or whose album contains "Ixmezo", leave the tiles unchanged.
            if (currentTrack == null || currentTrack.Album == null || currentTrack.Album.Contains("Ixmezo"))
            {
                return;
            }

            try
            {
                // With no cached station art, the bundled no-art image is used for every tile
                // image below.
                if (string.IsNullOrWhiteSpace(cachedStationArtUrl))
                {
                    cachedStationArtUrl = @"appdata:/Assets/Tiles/NoArtMedium.png";
                }

                NowPlayingMedium nowPlayingMedium = new NowPlayingMedium();
                string currentTrackAlbumArtUrl = null;
                if (currentTrack.AlbumArt != null)
                {
                    currentTrackAlbumArtUrl = currentTrack.AlbumArt.AbsoluteUri;
                }

                var frontImageUri = nowPlayingMedium.CreateTileImage(cachedStationArtUrl,
                    currentTrackAlbumArtUrl, currentTrack.Title,
                    currentTrack.Artist, currentTrack.Album, stationName);
                nowPlayingMedium = null;

                PinMedium pinMedium = new PinMedium();
                var backImageUri = pinMedium.CreateTileImage(cachedStationArtUrl);

                NowPlayingLarge nowPlayingLarge = new NowPlayingLarge();
                string largeTileAlbumArtUrl = null;
                if (currentTrack.AlbumArt != null)
                {
                    largeTileAlbumArtUrl = currentTrack.AlbumArt.AbsoluteUri;
                }

                var backWideBackgroundUri = nowPlayingLarge.CreateTileImage(cachedStationArtUrl,
                    largeTileAlbumArtUrl, currentTrack.Title,
                    currentTrack.Artist, currentTrack.Album, stationName);
                nowPlayingLarge = null;

                var tileData = new FlipTileData
                {
                    BackgroundImage = frontImageUri,
                    BackBackgroundImage = backImageUri,
                    Title = string.Empty,
                    BackTitle = stationName
                };

                //Add tile data to background playback
                var stationTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString().Contains(HttpUtility.UrlEncode(stationId)));
                // The station's pinned tile is matched by the URL-encoded station id in its
                // navigation URI; if none is pinned, only the primary tile is updated.
                if (stationTile != null)
                {
                    stationTile.Update(tileData);
                }

                // The station tile has already been updated, so these static backs and the wide
                // image apply only to the first active tile, which is the application's primary
                // tile.
                tileData.BackBackgroundImage = new Uri(@"appdata:/Assets/NewAssets/IxmezoMediumStatic.png");
                tileData.WideBackBackgroundImage = new Uri("appdata:/Assets/NewAssets/IxmezoLargeStatic.png");
                tileData.WideBackgroundImage = backWideBackgroundUri;
                tileData.BackTitle = string.Empty;

                //Add tile data to foreground playback
                ShellTile.ActiveTiles.First().Update(tileData);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends the track only when the stored list is empty or its newest entry (index 0) has a
        /// different Tag. For example, stored [A, …] plus A adds nothing, while B is added. The
        /// playlist is written alongside only when a track was added and the playlist is non-empty.
        /// </summary>
        private void AppendTrackToHistory(AudioTrack track)
        {
            var oldTracks = SessionHelper.ReadPreviousTracksFromIsolatedStorage(currentStation.StationId);
            if (oldTracks.Count == 0 || oldTracks.Count() > 0 && oldTracks[0].Tag != track.Tag)
            {
                SessionHelper.AddPreviousTrackToIsolatedStorage(currentStation.StationId, track);
                // So here in the background agent we track WHERE we are (for tombstoning). 
                // Since we already know, we may as well dump the playlist out as well
                if (listHolder.Playlist.AudioTracks.Count > 0)
                {
                    SessionHelper.WritePlaylistToIsolatedStorage(currentStation.StationId, listHolder.Playlist);
                }
            }
        }

        /// <summary>
        /// Caches the album art first so UpdateNowPlayingArtwork and the tile builders can read it
        /// locally; a track without art passes a null URL through.
        /// </summary>
        private async Task UpdateTiles(AudioTrack track)
        {
            string albumArtUrl = null;
            if (track != null && track.AlbumArt != null)
                albumArtUrl = track.AlbumArt.AbsoluteUri;

            await RalroZa.Helpers.CachedImageHelper.CacheImageAsync(albumArtUrl);

            UpdateNowPlayingArtwork(track);

            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                SetTileImages(currentStation.StationId,
                    SessionHelper.CurrentStationName,
                    SessionHelper.CurrentStationArtUrl, track);
            });
        }

        /// <summary>
        /// Three cases run on the dispatcher. Album art uses the cached file path, no art with a
        /// title uses no image, and a null title clears the lock screen. A null track does nothing.
        /// </summary>
        private async Task UpdateLockScreen(AudioTrack track)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                if (track != null && track.AlbumArt != null)
                {
                    LockScreenHelper.UpdateLockScreen(CachedImageWorker.GetCachedFilePath(track.AlbumArt.AbsoluteUri),
                        track.Tag, track.Title, track.Artist, track.Album, SessionHelper.CurrentStationName);
                    return;
                }

                if (track != null && track.AlbumArt == null && track.Title != null)
                {
                    LockScreenHelper.UpdateLockScreen(null, //just use white image for background
                        track.Tag, track.Title, track.Artist, track.Album, SessionHelper.CurrentStationName);
                    return;
                }

                // Any track reaching here has no album art, because the first branch returned, so
                // only the title decides.
                if (track != null && track.Title == null)
                {
                    LockScreenHelper.ClearLockScreen(); 
                }
            });
        }
    }
}
