// Replacement for the Microsoft.AppStudio.Phone library's AudioCoreServices (outside code, not served):
// the storage shared by the app and its audio agent.
namespace Microsoft.AppStudio.Phone.Audio.Services
{
    public class AudioCoreServices : IAudioCoreServices
    {
        public IIsolatedStorageService StorageService
        {
            get { return IsolatedStorageService.Instance; }
        }
    }
}
