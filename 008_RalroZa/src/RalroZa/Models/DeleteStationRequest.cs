/*
 * Request body for deleting a station: the constructor fixes the station token, and UserAuthToken
 * stays null until set before sending.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class DeleteStationRequest : BaseRequest {
        public DeleteStationRequest(string stationToken) {
            StationToken = stationToken;
        }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }
    }
}
