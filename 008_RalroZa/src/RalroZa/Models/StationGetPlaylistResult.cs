/*
 * The playlist items; BaseTrackOrAd's converter reads each one as a Track or an Ad.
 */
namespace RalroZa.Models {
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class StationGetPlaylistResult {
        [JsonProperty(PropertyName = "items")]
        public IEnumerable<BaseTrackOrAd> Tracks { get; set; }
    }
}
