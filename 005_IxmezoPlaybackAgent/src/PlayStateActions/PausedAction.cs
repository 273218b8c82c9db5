/*
 * On pause, Execute resets the tile images, clears the lock screen and turns off the session's
 * play-on-error flag; the player and track go unused.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.Analytics;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class PausedAction : BaseStateAction
    {
        #region Methods

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needed for app to not crash due to an API change." )]
        public async override Task Execute( BackgroundAudioPlayer player, AudioTrack track )
        {
            Tiles.All.ResetTileImages();

            Ixmezo.LockScreenAgent.LockScreenHelper.ClearLockScreen();

            // The flag is set before the yield, so it is already false when Execute first returns
            // to its caller.
            RalroZa.Helpers.SessionHelper.PlayOnError = false;
            await Task.Yield();
        }

        #endregion
    }
}
