/*
 * Reply to the ad metadata call, with the ad's details under result.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class AdGetAdMetadataResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public AdGetAdMetadataResult Result { get; set; }

        public bool IsNullEquivalent() {
            // A null, empty or blank status counts as null-equivalent.
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
