/*
 * Request body that registers a new account from username, password, zip code, birth year, gender
 * and e-mail opt-in. It is sent with the partner auth token rather than a user token.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserCreateUserRequest : BaseRequest {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "zipCode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// An int, so a birth year that is never set goes out as 0.
        /// </summary>
        [JsonProperty(PropertyName = "birthYear")]
        public int BirthYear { get; set; }

        [JsonProperty(PropertyName = "gender")]
        public string Gender { get; set; }

        [JsonProperty(PropertyName = "emailOptIn")]
        public bool EmailOptIn { get; set; }

        [JsonProperty(PropertyName = "partnerAuthToken")]
        public string PartnerAuthToken { get; set; }
    }
}
