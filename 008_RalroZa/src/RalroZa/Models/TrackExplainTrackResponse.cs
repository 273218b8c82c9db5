/*
 * Reply to the explain track call, with the explanations under result; a null, empty or blank
 * status makes it null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class TrackExplainTrackResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public TrackExplainTrackResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
