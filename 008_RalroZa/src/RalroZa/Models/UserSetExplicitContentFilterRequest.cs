/*
 * Carries the wanted explicit-content filter setting and the user's auth token as JSON; the flag
 * is false unless set.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserSetExplicitContentFilterRequest : BaseRequest {
        [JsonProperty(PropertyName = "isExplicitContentFilterEnabled")]
        public bool IsExplicitContentFilterEnabled { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
