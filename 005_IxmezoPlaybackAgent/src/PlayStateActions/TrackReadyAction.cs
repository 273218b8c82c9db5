/*
 * Runs when a track is ready to play. An expired sleep timer takes priority and pauses playback. A
 * station change or a pending clear request then rebuilds the playlist and plays its next track.
 * Otherwise the album art is cached if needed, and the session decides whether playback may
 * continue. Finally a static flag tells later actions to load artwork.
 */
using System;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.Analytics;
using RalroZa;
using RalroZa.Models;
using RalroZa.SleepFunction;
using RalroZa.Helpers;
using RalroZa.Extensions;
using Ixmezo.Tiles;
using Ixmezo.LockScreenAgent;
using Ixmezo.ImageCaching;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class TrackReadyAction : BaseStateAction
    {
        #region Fields (1)

        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;
        #endregion Fields

        #region Constructors (1)

        public TrackReadyAction(CurrentStation currentStation, PlaylistHolder listHolder, IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        #endregion Constructors

        #region Methods (2)

        // Public Methods (1) 

        public override async System.Threading.Tasks.Task Execute(BackgroundAudioPlayer player, AudioTrack track)
        {
            // check for expired sleep timer, if we need to sleep
            // pause playback, and return
            if (SleepTimer.ShouldSleep())
            {
                // The timer is marked as fired before pausing; nothing after the return runs, so
                // no artwork flag or playlist work happens on this path.
                SleepTimer.MarkAsFired();
                player.Pause();
                return;
            }

            CurrentStation nowPlayingStation = CurrentStation.LoadNowPlayingStation();
            // The session's player-error state is reset on every ready track that gets past the
            // sleep check.
            SessionHelper.ResetAudioPlayerError();
            bool clear = SessionHelper.ShouldClearPlaylist();
            // An empty held station never rebuilds, even when a clear is pending; the clear flag
            // then stays set for a later action to see. Example: non-empty station, same as now
            // playing, clear set: the branch is taken.
            if (!this.currentStation.IsEmpty && (!nowPlayingStation.Matches(this.currentStation) || clear))
            {
                SessionHelper.ClearShouldClearPlaylist();
                this.listHolder.Playlist.Clear();
                player.Track = await this.listHolder.Playlist.GetNextTrack(this.currentStation, this.model, false);
                player.PlayTrack();
            }
            else
            {
                // Caching is skipped when the track or its art is missing, or when the art's
                // original string is already cached.
                if (track != null && track.AlbumArt != null && !CachedImageWorker.IsCached(track.AlbumArt.OriginalString))
                {
                    await RalroZa.Helpers.CachedImageHelper.CacheImageAsync(track.AlbumArt.AbsoluteUri);
                }
                this.CheckShouldContinue(player);
                // Set even when CheckShouldContinue has just paused playback.
                BaseStateAction.LoadArtwork = true;
            }
        }

        // Private Methods (1) 

        private void CheckShouldContinue(BackgroundAudioPlayer player)
        {
            // When the session says not to continue, it flags the idle message, clears
            // ShouldPause, pauses, and resets tiles and lock screen.
            bool shouldContinue = SessionHelper.ShouldContinuePlay();
            if (!shouldContinue)
            {
                SessionHelper.SetShowIdleMessage();
                SessionHelper.ShouldPause = false;
                player.Pause();
                All.ResetTileImages();
                LockScreenHelper.ClearLockScreen();
            }
        }

        #endregion Methods
    }
}
