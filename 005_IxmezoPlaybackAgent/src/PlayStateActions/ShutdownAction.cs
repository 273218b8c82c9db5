/*
 * Handles shutdown by resetting tile images, clearing the lock screen, deleting the stored station
 * session and clearing the pause flag. It then awaits reporting of stopped playback.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Helpers;
using Ixmezo.Tiles;
using Ixmezo.LockScreenAgent;
using Ixmezo.Analytics;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class ShutdownAction : BaseStateAction
    {
        public async override Task Execute(BackgroundAudioPlayer player, AudioTrack track)
        {
            All.ResetTileImages();
            LockScreenHelper.ClearLockScreen();
            SessionHelper.DeleteStationSession();
            SessionHelper.ShouldPause = false;
            await TrackingHelper.TrackStoppedPlayback();
        }
    }
}
