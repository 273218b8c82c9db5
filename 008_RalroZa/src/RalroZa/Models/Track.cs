/*
 * A playlist song as read from the JSON, plus the station token the client stamps on it
 * afterwards. SerializedForAudioPlayer flattens it into an eleven-field tag joined by pipes. An
 * ad's tag has the same eleven positions, with isAd in the sixth, so a track tag and an ad tag
 * line up field by field.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class Track : BaseTrackOrAd {
        [JsonProperty(PropertyName = "trackToken")]
        public string TrackToken { get; set; }

        [JsonProperty(PropertyName = "songName")]
        public string SongName { get; set; }

        [JsonProperty(PropertyName = "artistName")]
        public string ArtistName { get; set; }

        [JsonProperty(PropertyName = "albumName")]
        public string AlbumName { get; set; }

        [JsonProperty(PropertyName = "albumArtUrl")]
        public string AlbumArtUrl { get; set; }

        [JsonProperty(PropertyName = "audioUrl")]
        public string AudioUrl { get; set; }

        [JsonProperty(PropertyName = "audioUrlMap")]
        public AudioUrlMap AudioUrlMap { get; set; }

        /// <summary>
        /// This flag and SongRating fill the tag's second and third fields.
        /// </summary>
        [JsonProperty(PropertyName = "allowFeedback")]
        public bool AllowFeedback { get; set; }

        [JsonProperty(PropertyName = "songRating")]
        public int SongRating { get; set; }

        [JsonProperty(PropertyName = "trackLength")]
        public int TrackLength { get; set; }

        [JsonProperty(PropertyName = "shareUrl")]
        public string ShareUrl { get; set; }

        /// <summary>
        /// The station token the track was fetched for; set by the client.
        /// </summary>
        [JsonIgnore]
        public string StationId { get; set; }

        /// <summary>
        /// The tag TrackTagHelper reads: token|allowFeedback|rating|share url|station|isAd|station
        /// name|song|artist|album|seconds.
        /// </summary>
        public string SerializedForAudioPlayer(string stationName) {
            // string.Join writes the bools as True or False, and a null share url leaves that
            // field empty. For example, token t1, feedback allowed, rating 1, no share url,
            // station s9 named Rock and 200 seconds gives
            // t1|True|1||s9|False|Rock|song|artist|album|200.
            return string.Join("|", TrackToken, AllowFeedback, SongRating, ShareUrl, StationId, false, stationName, SongName, ArtistName, AlbumName, TrackLength);
        }
    }
}
