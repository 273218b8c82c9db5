// Replacement for the Microsoft.AppStudio.Phone library's IsolatedStorageService (outside code, not served):
// objects kept as JSON files in the app's isolated store, which the app and its agents share.
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.AppStudio.Phone
{
    public interface IIsolatedStorageService
    {
        T Read<T>(string file);

        void Write<T>(T value, string file);
    }

    public class IsolatedStorageService : IIsolatedStorageService, IStorageService
    {
        private static readonly IsolatedStorageService instance = new IsolatedStorageService();

        private static readonly object gate = new object();

        public static IsolatedStorageService Instance
        {
            get { return instance; }
        }

        /// <summary>Reads the object kept in the file, or default(T) when there is no such file.</summary>
        public T Read<T>(string file)
        {
            string text = this.Read(file);
            return text == null ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>Reads the file's text, or null when there is no such file.</summary>
        public string Read(string file)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.FileExists(file))
                    {
                        return null;
                    }

                    using (var reader = new StreamReader(storage.OpenFile(file, FileMode.Open, FileAccess.Read)))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        public void Write<T>(T value, string file)
        {
            this.WriteAsync(JsonConvert.SerializeObject(value), file);
        }

        /// <summary>Writes the text as the file's content; it is written when this returns.</summary>
        public Task WriteAsync(string content, string file)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string folder = Path.GetDirectoryName(file);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        storage.CreateDirectory(folder);
                    }

                    using (var writer = new StreamWriter(storage.OpenFile(file, FileMode.Create, FileAccess.Write)))
                    {
                        writer.Write(content);
                    }
                }
            }

            return Task.CompletedTask;
        }

        public bool FileExists(string file)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    return storage.FileExists(file);
                }
            }
        }

        public Task DeleteFileAsync(string file)
        {
            this.DeleteFile(file);
            return Task.CompletedTask;
        }

        public void DeleteFile(string file)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists(file))
                    {
                        storage.DeleteFile(file);
                    }
                }
            }
        }

        public void MoveFile(string from, string to)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.FileExists(to))
                    {
                        storage.DeleteFile(to);
                    }

                    storage.MoveFile(from, to);
                }
            }
        }

        public void CreateDirectory(string folder)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    storage.CreateDirectory(folder);
                }
            }
        }

        public void DeleteFolderContents(string folder)
        {
            lock (gate)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (storage.DirectoryExists(folder))
                    {
                        foreach (string file in storage.GetFileNames(Path.Combine(folder, "*")))
                        {
                            storage.DeleteFile(Path.Combine(folder, file));
                        }
                    }
                }
            }
        }
    }
}
