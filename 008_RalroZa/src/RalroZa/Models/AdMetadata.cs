namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// What an ad plays and shows.
    /// </summary>
    public class AdMetadata : IAd {
        [JsonProperty(PropertyName = "adToken")]
        public string AdToken { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "companyName")]
        public string CompanyName { get; set; }

        [JsonProperty(PropertyName = "clickThroughUrl")]
        public string ClickThroughUrl { get; set; }

        [JsonProperty(PropertyName = "imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty(PropertyName = "audioUrl")]
        public string AudioUrl { get; set; }

        [JsonProperty(PropertyName = "audioUrlMap")]
        public AudioUrlMap AudioUrlMap { get; set; }

        [JsonProperty(PropertyName = "trackLength")]
        public int TrackLength { get; set; }

        /// <summary>
        /// An ad can be played only when it has somewhere to play from.
        /// </summary>
        public bool CanBeUsedOnTrack() {
            return !string.IsNullOrEmpty(AudioUrl) || AudioUrlMap != null;
        }

        /// <summary>
        /// The tag in the track's form, with the click-through address as the share url and isAd set.
        /// </summary>
        public string SerializedForAudioPlayer(string stationId, string stationName) {
            return string.Join("|", AdToken, false, 0, ClickThroughUrl, stationId, true, stationName, Title, CompanyName, string.Empty, TrackLength);
        }
    }
}
