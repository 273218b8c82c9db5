/*
 * Reply to the station details call; a null, empty or blank status makes IsNullEquivalent true.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;
    using Newtonsoft.Json;

    public class StationGetStationResponse : BaseResponse, INullEquivalentAware {
        [JsonProperty(PropertyName = "result")]
        public StationGetStationResult Result { get; set; }

        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
