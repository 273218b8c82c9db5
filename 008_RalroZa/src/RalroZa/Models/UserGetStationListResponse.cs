/*
 * Holds a station-list reply's result object, and counts the reply as null-equivalent when its
 * Status is null, empty or whitespace.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class UserGetStationListResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public UserGetStationListResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
