/*
 * Handles a stop request. It stops the player, then removes the saved state by deleting the
 * previous playlists and the station session. It resets the tiles and the lock screen. ShouldPause
 * is set to false, so the play action's early-return check no longer blocks the next play request.
 */
#region
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.LockScreenAgent;
using Ixmezo.Tiles;
using RalroZa;
using RalroZa.Helpers;
using RalroZa.Models;
#endregion

namespace Ixmezo.PlaybackAgent.UserActions
{
    public class StopUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        public StopUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.Stop; }
        }

        protected override async Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            player.Stop();
            string stationId = currentStation.StationId;

            SessionHelper.DeletePreviousPlaylists();
            SessionHelper.DeleteStationSession();
            All.ResetTileImages();
            LockScreenHelper.ClearLockScreen();
            SessionHelper.ShouldPause = false;

            // The only await is Task.Yield, which runs after all of the synchronous cleanup above
            // has finished.
            await Task.Yield();
        }
    }
}
