// Replacement for the Microsoft.AppStudio.Phone library's IAudioData (outside code, not served).
using System;

namespace Microsoft.AppStudio.Phone.Audio.Data
{
    public interface IAudioData
    {
        void Refresh();

        void ChangeState(Action<AudioState> change);
    }
}
