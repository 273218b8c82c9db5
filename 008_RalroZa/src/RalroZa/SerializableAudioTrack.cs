/*
 * Converts a background-audio Playlist into plain objects of strings, dates and arrays and
 * rebuilds a Playlist from them. GetPlaylist copies each AudioTrack's text fields, its URIs as
 * strings and the playlist timestamp; GetAsPlaylist turns those strings back into Uri and
 * AudioTrack objects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Models;

namespace RalroZa
{
    public class SerializableAudioTrack
    {
        public SerializableAudioTrack() { }

        public string Album { get; set; }
        public string AlbumArtUri { get; set; }
        public string Artist { get; set; }
        public TimeSpan Position { get; set; }
        public string Tag { get; set; }
        public string Title { get; set; }
        public int TrackNumberinPlaylist { get; set; }
        public string TrackUri { get; set; }
    }

    public class SerializablePlaylist
    {
        public DateTime ReceivedDate { get; set; }
        public SerializableAudioTrack[] Tracks { get; set; }

        /// <summary>
        /// Position and TrackNumberinPlaylist are not filled here, so they keep their defaults. A
        /// null AlbumArt becomes a null string, while Source is converted without a null check.
        /// </summary>
        public static SerializablePlaylist GetPlaylist(Playlist list)
        {
            var serializable = new SerializablePlaylist();

            var tracks = new List<SerializableAudioTrack>();
            foreach (var track in list.AudioTracks)
            {
                tracks.Add(new SerializableAudioTrack
                {
                    Album = track.Album,
                    Artist = track.Artist,
                    Title = track.Title,
                    Tag = track.Tag,
                    AlbumArtUri = track.AlbumArt != null ? track.AlbumArt.ToString() : null,
                    TrackUri = track.Source.ToString(),
                });
            }
            serializable.ReceivedDate = list.TimeStamp;
            serializable.Tracks = tracks.ToArray();

            return serializable;
        }

        /// <summary>
        /// A null or empty Tracks array yields a Playlist with no tracks but the saved
        /// ReceivedDate. Each rebuilt track enables only the Pause control, since the original
        /// controls are not stored, and a null TrackUri makes new Uri throw.
        /// </summary>
        public Playlist GetAsPlaylist()
        {
            var tracks = new List<AudioTrack>();
            if (Tracks != null && Tracks.Length > 0)
            {
                foreach (var sTrack in Tracks)
                {
                    var art = (sTrack.AlbumArtUri != null ? new Uri(sTrack.AlbumArtUri) : null);
                    tracks.Add(new AudioTrack(new Uri(sTrack.TrackUri), sTrack.Title, sTrack.Artist, sTrack.Album, 
                        art, sTrack.Tag, EnabledPlayerControls.Pause));
                }
            }

            return new Playlist(ReceivedDate, tracks);
        }
    }

} //.. end of namespace...
