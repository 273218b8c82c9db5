// Stand-in for the phone's Microsoft.Xna.Framework.Media.MediaLibrary: the music on the phone is the
// artists a test puts in OnPhone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        /// <summary>The artists of the music on the phone.</summary>
        public static readonly List<Artist> OnPhone = new List<Artist>();

        public IEnumerable<Artist> Artists
        {
            get { lock (OnPhone) { return OnPhone.ToList(); } }
        }

        public void Dispose()
        {
        }
    }
}
