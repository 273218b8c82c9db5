// Replacement for the Microsoft.AppStudio.Phone library's IAudioCoreServices (outside code, not served).
namespace Microsoft.AppStudio.Phone.Audio.Services
{
    public interface IAudioCoreServices
    {
        IIsolatedStorageService StorageService { get; }
    }
}
