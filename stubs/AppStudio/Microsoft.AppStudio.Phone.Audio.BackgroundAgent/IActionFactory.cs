// Replacement for the Microsoft.AppStudio.Phone library's IActionFactory (outside code, not served):
// gives the action for a user action or a play state, or null when the base implementation is to run.
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.PlayStateActions;
using Microsoft.AppStudio.Phone.Audio.Data;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent
{
    public interface IActionFactory
    {
        IBackgroundAudioUserAction GetUserAction(IAudioData audioData, UserAction action);

        IBackgroundAudioPlayStateAction GetPlayStateAction(IAudioData audioData, PlayState playState);
    }
}
