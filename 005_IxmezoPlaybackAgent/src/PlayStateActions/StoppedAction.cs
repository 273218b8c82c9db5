/*
 * On stop, resets the tile images and clears the lock screen, then awaits the stopped-playback
 * tracking call; the player and track arguments are not read.
 */
using System;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.Analytics;
using Ixmezo.Tiles;
using Ixmezo.LockScreenAgent;
using Ixmezo.ImageCaching;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class StoppedAction : BaseStateAction
    {
        #region Constructors

        #endregion

        #region Methods

        public override async System.Threading.Tasks.Task Execute(BackgroundAudioPlayer player, AudioTrack track)
        {
            All.ResetTileImages();
            LockScreenHelper.ClearLockScreen();
            await TrackingHelper.TrackStoppedPlayback();
        }

        #endregion
    }
}
