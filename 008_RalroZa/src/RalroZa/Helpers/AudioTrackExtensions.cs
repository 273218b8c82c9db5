/*
 * Builds and inspects background-audio tracks: SetTrackFromAd fills a track from ad metadata and
 * picks its URL by the current quality setting, while the other methods classify tracks as ads or
 * special entries and compare two tracks by artist and title.
 */
using System;
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Models;

namespace RalroZa.Helpers
{
    public static class AudioTrackExtensions
    {
        public static void SetTrackFromAd(this AudioTrack track, AdMetadata advertMetadata, CurrentStation station)
        {
            // AudioTrack properties may only be changed inside a BeginEdit/EndEdit pair, so every
            // assignment below sits between the two calls.
            track.BeginEdit();

            track.Title = advertMetadata.Title;
            track.Artist = advertMetadata.CompanyName;

            var audioUrl = advertMetadata.AudioUrl;
            // With a URL map, Low and Medium always take the map's entry; High, or any other
            // setting when AudioUrl is empty, takes map.High, so any other setting keeps a
            // non-empty AudioUrl.
            if (advertMetadata.AudioUrlMap != null)
            {
                var audioSetting = Playlist.CheckNetworkAndGetAudioQualitySetting();
                if (audioSetting == AudioQualitySetting.Low)
                {
                    audioUrl = advertMetadata.AudioUrlMap.Low.AudioUrl;
                }
                else if (audioSetting == AudioQualitySetting.Medium)
                {
                    audioUrl = advertMetadata.AudioUrlMap.Medium.AudioUrl;
                }
                else if (string.IsNullOrEmpty(audioUrl) || audioSetting == AudioQualitySetting.High)
                {
                    audioUrl = advertMetadata.AudioUrlMap.High.AudioUrl;
                }
            }

            // A null URL leaves the track's previous Source in place.
            if (audioUrl != null)
            {
                track.Source = new Uri(audioUrl);
            }

            track.AlbumArt = !string.IsNullOrEmpty(advertMetadata.ImageUrl) ? new Uri(advertMetadata.ImageUrl) : null;
            // Tag carries the serialized ad with the station id and name; IsAd later reads it back
            // through TrackTagHelper.
            track.Tag = advertMetadata.SerializedForAudioPlayer(station.StationId, SessionHelper.CurrentStationName);

            track.EndEdit();
        }

        public static bool IsSpecialIxmezoTrack(this AudioTrack track)
        {
            if (track == null)
            {
                return false;
            }

            return track.Title == "Explicit Warning" || track.Artist == "Ixmezo" || track.Album == "Ixmezo" || track.Source == null;
        }

        public static bool IsAd(this AudioTrack track)
        {
            if (track == null)
            {
                return false;
            }

            if (track.Artist == "Ixmezo" || track.Album == "Ixmezo")
            {
                return true;
            }

            return !string.IsNullOrEmpty(track.Tag) && TrackTagHelper.GetIsAd(track.Tag);
        }

        public static bool IsTrackMatch(this AudioTrack track1, AudioTrack track2)
        {
            if (track1 == null || track2 == null)
            {
                return false;
            }

            if (ReferenceEquals(track1, track2))
            {
                return true;
            }

            // CompareOrdinal treats two null strings as equal, so two tracks that both have null
            // artist and title also match.
            if (string.CompareOrdinal(track1.Artist, track2.Artist) == 0 && string.CompareOrdinal(track1.Title, track2.Title) == 0)
            {
                return true;
            }

            return false;
        }
    }
}
