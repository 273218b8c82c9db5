// Stand-in for the phone's Microsoft.Xna.Framework.Media.Album: its art, when it has one, is the image file
// it was given.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Album : IDisposable
    {
        private readonly string artFile;

        public Album(string artFile)
        {
            this.artFile = artFile;
        }

        public bool HasArt
        {
            get { return this.artFile != null; }
        }

        public Stream GetThumbnail()
        {
            return this.HasArt ? File.OpenRead(this.artFile) : null;
        }

        public void Dispose()
        {
        }
    }
}
