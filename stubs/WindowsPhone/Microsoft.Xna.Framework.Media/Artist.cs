// Stand-in for the phone's Microsoft.Xna.Framework.Media.Artist: an artist with its albums and songs.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Artist
    {
        public Artist(string name, List<Album> albums, List<string> songs)
        {
            this.Name = name;
            this.Albums = albums;
            this.Songs = songs;
        }

        public string Name { get; private set; }

        public List<Album> Albums { get; private set; }

        public List<string> Songs { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
