/*
 * Wraps a playlist; the private setter leaves the constructor as its only assignment.
 */
using RalroZa.Models;

namespace Ixmezo.PlaybackAgent
{
    public class PlaylistHolder
    {
        public PlaylistHolder(Playlist playlist)
        {
            Playlist = playlist;
        }

        public Playlist Playlist { get; private set; }
    }
}
