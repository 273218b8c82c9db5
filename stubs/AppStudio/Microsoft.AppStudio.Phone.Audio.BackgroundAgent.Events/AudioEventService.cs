// Replacement for the Microsoft.AppStudio.Phone library's AudioEventService (outside code, not served):
// tells each listener, one after another, of a play state or user action; none given, none told.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events
{
    public class AudioEventService : IAudioEventService
    {
        private readonly List<IAudioEventListener> listeners;

        public AudioEventService(IEnumerable<IAudioEventListener> listeners)
        {
            this.listeners = (listeners ?? Enumerable.Empty<IAudioEventListener>()).ToList();
        }

        public async Task TriggerListeners(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Chronology chronology)
        {
            foreach (IAudioEventListener listener in this.listeners)
            {
                await listener.OnPlayStateChanged(player, track, playState, chronology);
            }
        }

        public async Task TriggerListeners(BackgroundAudioPlayer player, AudioTrack track, UserAction action, Chronology chronology)
        {
            foreach (IAudioEventListener listener in this.listeners)
            {
                await listener.OnUserAction(player, track, action, chronology);
            }
        }
    }
}
