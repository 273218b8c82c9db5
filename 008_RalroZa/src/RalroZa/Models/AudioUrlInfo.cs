/*
 * One quality's entry in an audio url map: its stream address.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class AudioUrlInfo {
        [JsonProperty(PropertyName = "audioUrl")]
        public string AudioUrl { get; set; }
    }
}
