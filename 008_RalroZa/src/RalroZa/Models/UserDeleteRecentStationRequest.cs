/*
 * Names a user and a station token; the constructor sets both, while UserAuthToken stays null
 * until assigned.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// Kept on the device; never sent.
    /// </summary>
    public class UserDeleteRecentStationRequest : BaseRequest {
        /// <summary>
        /// With no parameterless constructor, Json.NET reading this type calls this one, matching
        /// parameters to properties by name.
        /// </summary>
        public UserDeleteRecentStationRequest(string userId, string stationToken) {
            UserId = userId;
            StationToken = stationToken;
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
