// Stand-in for the phone's Microsoft.Phone.Shell.ShellTile: the app's tiles on the Start screen. What each tile
// shows is kept (Shown) and written to the console. The first tile is the app's own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Phone.Shell
{
    public class ShellTile
    {
        private static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };

        private readonly Dictionary<string, object> shown = new Dictionary<string, object>();

        private ShellTile(Uri navigationUri)
        {
            this.NavigationUri = navigationUri;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (tiles) { return tiles.ToList(); } }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows: its properties by name.</summary>
        public IReadOnlyDictionary<string, object> Shown
        {
            get { lock (this.shown) { return new Dictionary<string, object>(this.shown); } }
        }

        /// <summary>
        /// supportsWideTile is ignored here; on the phone it decides whether the user may resize
        /// the tile to wide.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            var tile = new ShellTile(navigationUri);
            lock (tiles)
            {
                if (tiles.Any(t => t.NavigationUri.ToString() == navigationUri.ToString()))
                {
                    throw new InvalidOperationException("A tile with this navigation URI is already pinned.");
                }

                tiles.Add(tile);
            }

            // On the phone, pinning takes the user to Start and deactivates the app; here the app
            // goes on.
            tile.Update(initialData);
        }

        public void Update(ShellTileData data)
        {
            lock (this.shown)
            {
                foreach (KeyValuePair<string, object> value in data.Values)
                {
                    if (value.Value == null)
                    {
                        this.shown.Remove(value.Key);
                    }
                    else
                    {
                        this.shown[value.Key] = value.Value;
                    }
                }

                Console.WriteLine("Tile " + this.NavigationUri + ": " + string.Join(", ", this.shown.Select(p => p.Key + "=" + p.Value)));
            }
        }

        public void Delete()
        {
            lock (tiles)
            {
                tiles.Remove(this);
            }
        }
    }
}
