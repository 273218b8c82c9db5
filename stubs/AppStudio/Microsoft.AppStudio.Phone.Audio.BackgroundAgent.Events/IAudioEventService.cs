// Replacement for the Microsoft.AppStudio.Phone library's IAudioEventService (outside code, not served).
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events
{
    public interface IAudioEventService
    {
        Task TriggerListeners(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Chronology chronology);

        Task TriggerListeners(BackgroundAudioPlayer player, AudioTrack track, UserAction action, Chronology chronology);
    }
}
