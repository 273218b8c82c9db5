// Replacement for the Microsoft.AppStudio.Phone library's IBackgroundAudioUserAction (outside code, not served).
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;

namespace Microsoft.AppStudio.Phone.Audio.BackgroundAgent
{
    public interface IBackgroundAudioUserAction
    {
        Task Execute(BackgroundAudioPlayer player, AudioTrack track, object param);
    }
}
