/*
 * Asks for the next playlist of one station, by user token and station token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class StationGetPlaylistRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset keeps it null, which is distinct from an explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "forceExplicitContentFilterEnabled")]
        public bool? ForceExplicitContentFilterEnabled { get; set; }
    }
}
