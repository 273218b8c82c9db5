/*
 * Reply to the filter query, with the filter flag under result; a null, empty or blank status
 * makes it null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class UserGetExplicitContentFilterResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public ExplicitContentFilterResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
