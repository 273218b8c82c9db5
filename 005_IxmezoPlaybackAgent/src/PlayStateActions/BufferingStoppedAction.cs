/*
 * Handles the buffering-stopped state without side effects; the player and track arguments are
 * never read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using Ixmezo.Analytics;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class BufferingStoppedAction : BaseStateAction
    {
        #region Methods

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needed for app to not crash due to an API change." )]
        public async override Task Execute( BackgroundAudioPlayer player, AudioTrack track )
        {
            // The only step is one yield, so the returned task finishes after the caller's
            // synchronous code resumes.
            await Task.Yield();
        }

        #endregion
    }
}
