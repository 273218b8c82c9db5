/*
 * Reply to account creation; its result has the same shape as a login's, and a blank status makes
 * it null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class UserCreateUserResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public UserLoginResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
