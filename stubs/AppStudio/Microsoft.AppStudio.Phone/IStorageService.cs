// Replacement for the Microsoft.AppStudio.Phone library's IStorageService (outside code, not served).
using System.Threading.Tasks;

namespace Microsoft.AppStudio.Phone
{
    public interface IStorageService
    {
        Task DeleteFileAsync(string file);

        Task WriteAsync(string content, string file);
    }
}
