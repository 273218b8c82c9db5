/*
 * Groups the per-quality entries read from the JSON; a quality the reply leaves out stays null.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// The audio address for each quality.
    /// </summary>
    public class AudioUrlMap {
        /// <summary>
        /// Each property maps a JSON key ending in Quality to a shorter name.
        /// </summary>
        [JsonProperty(PropertyName = "lowQuality")]
        public AudioUrlInfo Low { get; set; }

        [JsonProperty(PropertyName = "mediumQuality")]
        public AudioUrlInfo Medium { get; set; }

        [JsonProperty(PropertyName = "highQuality")]
        public AudioUrlInfo High { get; set; }
    }
}
