/*
 * Reply to the playlist call; result holds the items, and a null, empty or blank status counts as
 * null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class StationGetPlaylistResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public StationGetPlaylistResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
