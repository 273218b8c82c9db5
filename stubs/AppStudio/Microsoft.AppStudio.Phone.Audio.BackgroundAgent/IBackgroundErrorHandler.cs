// Replacement for the Microsoft.AppStudio.Phone library's IBackgroundErrorHandler (outside code, not served):
// answers true when it started a track in place of the one that failed.
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent
{
    public interface IBackgroundErrorHandler
    {
        Task<bool> HandleError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal);
    }
}
