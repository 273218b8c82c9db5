/*
 * Asks whether the explicit content filter is on, with only the user token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserGetExplicitContentFilterRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
