// Replacement for the Microsoft.AppStudio.Phone library's IAudioEventListener (outside code, not served):
// told of each play state and user action before and after the agent's action.
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events
{
    public interface IAudioEventListener
    {
        Task OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Chronology chronology);

        Task OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, Chronology chronology);
    }
}
