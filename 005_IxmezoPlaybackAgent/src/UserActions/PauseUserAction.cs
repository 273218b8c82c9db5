/*
 * Handles a pause user action. The base Execute records Pause as the last user action. This class
 * then clears an expired sleep timer and pauses only when the player's current track matches the
 * given track. The stopped-playback tracking call is awaited in every case.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Phone.BackgroundAudio;

using Ixmezo.Analytics;

using RalroZa;
using RalroZa.Models;
using RalroZa.SleepFunction;
using RalroZa.Helpers;
using RalroZa.Extensions;

using Ixmezo.Tiles;
using Ixmezo.LockScreenAgent;

namespace Ixmezo.PlaybackAgent.UserActions
{
    public class PauseUserAction : BaseUserAction
    {
        #region Fields (1)

        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        #endregion Fields

        #region Constructors (1)

        public PauseUserAction(CurrentStation currentStation, PlaylistHolder listHolder, IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        #endregion Constructors

        #region Properties (1)

        protected override UserAction ActionType
        {
            get { return UserAction.Pause; }
        }

        #endregion Properties

        #region Methods (1)

        // Protected Methods (1) 

        protected override async Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, object param)
        {
            // Runs before the track check, so an expired timer is cleared even when no pause
            // happens.
            SleepTimer.ClearExpiredTimer();
            // A mismatch skips the pause and leaves tiles and lock screen untouched; tracking
            // still follows.
            if (player.Track.IsTrackMatch(track))
            {
                All.ResetTileImages();
                LockScreenHelper.ClearLockScreen();
                player.Pause();
            }
            await TrackingHelper.TrackStoppedPlayback();
        }

        #endregion Methods
    }
}
