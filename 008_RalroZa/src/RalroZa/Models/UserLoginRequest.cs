/*
 * Carries a login request's fields under the service's JSON names, alongside the inherited sync
 * time; the constructor sets the login type and the caller fills the credential fields.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// Login by user name and password ("user") or by an associated device ("deviceId").
    /// </summary>
    public class UserLoginRequest : BaseRequest {
        /// <summary>
        /// The login type is not checked here; any string, null included, is sent as given.
        /// </summary>
        public UserLoginRequest(string loginType) {
            LoginType = loginType;
        }

        [JsonProperty(PropertyName = "loginType")]
        public string LoginType { get; set; }

        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "partnerAuthToken")]
        public string PartnerAuthToken { get; set; }
    }
}
