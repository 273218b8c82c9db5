// Replacement for the Microsoft.AppStudio.Phone library's IBackgroundAudioPlayStateAction (outside code, not served).
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent.PlayStateActions
{
    public interface IBackgroundAudioPlayStateAction
    {
        Task Execute(BackgroundAudioPlayer player, AudioTrack track);
    }
}
