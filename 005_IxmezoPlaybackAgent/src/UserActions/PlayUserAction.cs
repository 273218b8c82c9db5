/*
 * Handles a play request for the background audio player. It first clears an expired sleep timer,
 * then ignores the request when ShouldPause is already set and a track is loaded. After the user
 * is confirmed logged in, it takes one of three paths. If the player is empty, it cues the next
 * playlist track. If the playlist is still in date, it resumes the given track, reloading it at
 * the same position after an error or for an ad. If the playlist has expired, it cues the next
 * track. Each path that passes the login check records a playback start.
 */
#region
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.Analytics;
using Ixmezo.LockScreenAgent;
using Ixmezo.Tiles;
using RalroZa;
using RalroZa.Extensions;
using RalroZa.Helpers;
using RalroZa.Models;
using RalroZa.SleepFunction;
#endregion

namespace Ixmezo.PlaybackAgent.UserActions
{
    public class PlayUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;
        private readonly AudioPlayerState state;

        public PlayUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model,
            AudioPlayerState state)
        {
            this.state = state;
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.Play; }
        }

        protected override async Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            SleepTimer.ClearExpiredTimer();

            // The cueing branches below set ShouldPause before starting a track, so a second play
            // request arriving while one is loaded returns here.
            if (SessionHelper.ShouldPause && player.Track != null) return;

            if (await SessionHelper.EnsureUserLoggedIn(model))
            {
                // With no track loaded, the tiles and lock screen are reset before the next track
                // is fetched and started.
                if (player.Track == null)
                {
                    SessionHelper.ShouldPause = true;
                    All.ResetTileImages();
                    LockScreenHelper.ClearLockScreen();
                    await CueNextTrack(player);
                }
                else if (track != null && player.PlayerState != PlayState.Playing)
                {
                    if (listHolder.Playlist.IsInDate)
                    {
                        // Clearing the track and assigning the same one again reloads it, and the
                        // saved position is put back so playback continues at the point it
                        // stopped.
                        if (state.PreviousStateErrored || track.IsAd())
                        {
                            SessionHelper.ShouldPause = true;
                            TimeSpan trackTime = player.Position;
                            player.Track = null;
                            player.Track = track;
                            player.Position = trackTime;
                        }

                        player.Play();
                    }
                    else
                    {
                        //playlist is expired
                        SessionHelper.ShouldPause = true;
                        await CueNextTrack(player);
                    }
                }

                await TrackingHelper.TrackStartedPlayback();
            }
        }

        /// <summary>
        /// Awaiting the playlist can take time, so the fetched track is assigned and started only
        /// if the player isn't already playing by then; a track that started meanwhile is not
        /// replaced.
        /// </summary>
        private async Task CueNextTrack(BackgroundAudioPlayer player)
        {
            var track = await listHolder.Playlist.GetNextTrack(currentStation, model);
            if (player.PlayerState != PlayState.Playing)
            {
                player.Track = track;
                player.PlayTrack();
            }
        }
    }
}
