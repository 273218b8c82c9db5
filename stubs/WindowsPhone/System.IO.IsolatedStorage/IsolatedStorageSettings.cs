// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's key/value
// settings, kept as JSON in a file of the app's isolated store when saved.
using System.Collections.Generic;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static readonly Lazy<IsolatedStorageSettings> applicationSettings = new Lazy<IsolatedStorageSettings>(Load);

        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings.Value; }
        }

        public object this[string key]
        {
            set { lock (this.values) { this.values[key] = value; } }
        }

        public bool Contains(string key)
        {
            lock (this.values)
            {
                return this.values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (this.values)
            {
                this.values.Add(key, value);
            }
        }

        /// <summary>A saved value is read back as JSON and takes its type when first asked for.</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            lock (this.values)
            {
                value = default(T);
                if (!this.values.TryGetValue(key, out object stored))
                {
                    return false;
                }

                if (stored is JsonElement json)
                {
                    stored = json.Deserialize<T>();
                    this.values[key] = stored;
                }

                if (stored is T typed)
                {
                    value = typed;
                }

                return stored == null || stored is T;
            }
        }

        /// <summary>
        /// In this stub the settings reach the file only through Save; the phone also saves them
        /// itself when the app exits.
        /// </summary>
        public void Save()
        {
            lock (this.values)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream stream = storage.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                {
                    JsonSerializer.Serialize(stream, this.values);
                }
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var values = new Dictionary<string, object>();
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.FileExists(FileName))
                {
                    using (Stream stream = storage.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    {
                        foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(stream))
                        {
                            values[pair.Key] = pair.Value;
                        }
                    }
                }
            }

            return new IsolatedStorageSettings(values);
        }
    }
}
