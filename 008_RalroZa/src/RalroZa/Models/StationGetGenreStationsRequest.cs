/*
 * Asks for the genre station list with only the user token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class StationGetGenreStationsRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
