/*
 * Request body for adding music to a station, serialized under the JSON names in its attributes;
 * the constructor sets both tokens, while UserAuthToken stays null until the sender fills it in.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class StationAddMusicRequest : BaseRequest {
        public StationAddMusicRequest(string stationToken, string musicToken) {
            StationToken = stationToken;
            MusicToken = musicToken;
        }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }

        [JsonProperty(PropertyName = "musicToken")]
        public string MusicToken { get; set; }
    }
}
