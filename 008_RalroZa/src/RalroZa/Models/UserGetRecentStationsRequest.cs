/*
 * Carries a user id and auth token as the JSON fields userId and userAuthToken; the constructor
 * sets only the id, so the token stays null until assigned.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// Kept on the device; never sent.
    /// </summary>
    public class UserGetRecentStationsRequest : BaseRequest {
        public UserGetRecentStationsRequest(string userId) {
            UserId = userId;
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
