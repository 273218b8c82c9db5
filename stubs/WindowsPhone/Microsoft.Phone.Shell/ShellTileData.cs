// Stand-in for the phone's Microsoft.Phone.Shell.ShellTileData: the properties a tile update sets. A property left
// null leaves the tile's as it is; one cleared (by a notification's Action="Clear") is removed from the tile.
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        /// <summary>The properties this update sets by name; a null value clears that property.</summary>
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public string Title
        {
            get { return this.Get<string>("Title"); }
            set { this.Set("Title", value); }
        }

        protected T Get<T>(string name)
        {
            object value;
            return this.Values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        protected void Set(string name, object value)
        {
            if (value == null)
            {
                this.Values.Remove(name);
            }
            else
            {
                this.Values[name] = value;
            }
        }
    }
}
