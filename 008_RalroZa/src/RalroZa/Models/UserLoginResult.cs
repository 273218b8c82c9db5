/*
 * Maps a login result's JSON: the user id, the auth token, the ad and tracking flags and a
 * listening timeout in minutes; a missing flag or timeout deserializes as false or 0.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserLoginResult {
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "hasAudioAds")]
        public bool HasAudioAds { get; set; }

        [JsonProperty(PropertyName = "listeningTimeoutMinutes")]
        public int ListeningTimeoutMinutes { get; set; }

        [JsonProperty(PropertyName = "trackingEnabled")]
        public bool TrackingEnabled { get; set; }
    }
}
