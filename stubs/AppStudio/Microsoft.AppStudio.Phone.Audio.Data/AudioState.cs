// Replacement for the Microsoft.AppStudio.Phone library's audio state (outside code, not served):
// what the agent keeps of the playback between its calls.
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.Data
{
    public class AudioState
    {
        public UserAction LastUserAction { get; set; }
    }
}
