/*
 * Handles a skip-to-next request. The skip goes ahead only when the now-playing station still
 * allows one and the loaded track, if there is one, is not an ad. It clears any pending sleep
 * timer, records the skip and resets the tiles. It drops the playlist when a flag asks for that,
 * then loads and starts the next track once the user is logged in. A burst opportunity is tracked
 * for every allowed skip, even if the login check fails.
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
    public class SkipNextUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        public SkipNextUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.SkipNext; }
        }

        protected override async Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            string stationId = SessionHelper.ReadNowPlayingStationId();
            // A null track passes the ad check, so skipping from an empty player is allowed.
            if (SessionHelper.CanUserSkip(stationId) && (player.Track == null || !TrackTagHelper.GetIsAd(player.Track.Tag)))
            {
                if (SleepTimer.ShouldSleep()) SleepTimer.ClearSleepTimer();

                SessionHelper.ShouldPause = true;
                SessionHelper.RecordUserSkipped(stationId);
                All.ResetTileImages();
                // The flag is cleared first, so later skips keep the playlist unless the flag is
                // set again.
                if (SessionHelper.ShouldClearPlaylist())
                {
                    SessionHelper.ClearShouldClearPlaylist();
                    player.Track = null;
                    SessionHelper.DeletePreviousPlaylists();
                    listHolder.Playlist.Clear();
                }

                // The lock screen is cleared only when the playlist holds no tracks, for example
                // right after the clear above.
                if (listHolder.Playlist.AudioTracks.Count == 0)
                    LockScreenHelper.ClearLockScreen();

                if (await SessionHelper.EnsureUserLoggedIn(model))
                {
                    var nextTrack = await listHolder.Playlist.GetNextTrack(currentStation, model);

                    // Unlike the play action, the new track is assigned even while playing, so it
                    // replaces the current one.
                    player.Track = nextTrack;
                    player.PlayTrack();
                }

                await TrackingHelper.TrackBurstOpportunity();
            }
        }
    }
}
