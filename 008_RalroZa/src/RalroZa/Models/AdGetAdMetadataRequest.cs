/*
 * Request body asking for one ad's details, naming the user auth token and the ad token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class AdGetAdMetadataRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "adToken")]
        public string AdToken { get; set; }
    }
}
