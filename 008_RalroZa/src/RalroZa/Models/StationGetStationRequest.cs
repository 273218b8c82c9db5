/*
 * Asks for one station's details, naming the user token and the station token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class StationGetStationRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }
    }
}
