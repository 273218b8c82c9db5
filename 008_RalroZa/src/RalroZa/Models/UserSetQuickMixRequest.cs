/*
 * Carries an array of station ids as quickMixStationIds, with the user's auth token, as JSON.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserSetQuickMixRequest : BaseRequest {
        [JsonProperty(PropertyName = "quickMixStationIds")]
        public string[] QuickMixStationIds { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
