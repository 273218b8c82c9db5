/*
 * Reply to the genre stations call, whose result holds the categories; a null, empty or blank
 * status makes it null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class StationGetGenreStationsResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public StationGetGenreStationsResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
