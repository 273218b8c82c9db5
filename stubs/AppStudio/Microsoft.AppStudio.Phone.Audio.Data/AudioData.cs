// Replacement for the Microsoft.AppStudio.Phone library's AudioData (outside code, not served):
// the audio state kept in the isolated store, read again on Refresh and saved on each change.
using System;

namespace Microsoft.AppStudio.Phone.Audio.Data
{
    public class AudioData : IAudioData
    {
        private const string StateFileName = "AudioData.json";

        private readonly IIsolatedStorageService storage;

        private AudioState state;

        public AudioData(IIsolatedStorageService storage)
        {
            this.storage = storage;
            this.Refresh();
        }

        public void Refresh()
        {
            this.state = this.storage.Read<AudioState>(StateFileName) ?? new AudioState();
        }

        public void ChangeState(Action<AudioState> change)
        {
            change(this.state);
            this.storage.Write(this.state, StateFileName);
        }
    }
}
