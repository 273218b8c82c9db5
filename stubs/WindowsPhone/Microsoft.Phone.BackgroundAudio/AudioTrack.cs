// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.AudioTrack: what the background player plays
// and shows (source, titles, art, the app's tag, the controls it offers).
using System;

namespace Microsoft.Phone.BackgroundAudio
{
    public class AudioTrack
    {
        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt, string tag, EnabledPlayerControls enabledControls)
        {
            this.Source = source;
            this.Title = title;
            this.Artist = artist;
            this.Album = album;
            this.AlbumArt = albumArt;
            this.Tag = tag;
            this.PlayerControls = enabledControls;
        }

        public Uri Source { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; private set; }

        public Uri AlbumArt { get; set; }

        public string Tag { get; set; }

        public EnabledPlayerControls PlayerControls { get; set; }

        /// <summary>The track's length, as the player learns it from the source.</summary>
        public TimeSpan Duration { get; internal set; }

        /// <summary>Nothing is drawn, so an edit has nothing to hold back.</summary>
        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
        }
    }
}
