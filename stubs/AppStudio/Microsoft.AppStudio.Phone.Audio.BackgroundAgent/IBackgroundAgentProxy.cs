// Replacement for the Microsoft.AppStudio.Phone library's IBackgroundAgentProxy (outside code, not served):
// what an audio agent hands each of its callbacks to, with the base implementation to fall back on.
using System;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent
{
    public interface IBackgroundAgentProxy
    {
        void OnCancel(Action baseOnCancel);

        void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal, Action<BackgroundAudioPlayer, AudioTrack, Exception, bool> baseOnError);

        void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Action<BackgroundAudioPlayer, AudioTrack, PlayState> baseOnPlayStateChanged, Action notifyComplete);

        void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param, Action<BackgroundAudioPlayer, AudioTrack, UserAction, object> baseOnUserAction, Action notifyComplete);
    }
}
