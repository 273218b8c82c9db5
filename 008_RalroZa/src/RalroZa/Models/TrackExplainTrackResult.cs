/*
 * Explanations for one track, read from the explanations key; null if it is absent.
 */
namespace RalroZa.Models {
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class TrackExplainTrackResult {
        [JsonProperty(PropertyName = "explanations")]
        public IEnumerable<FocusTrait> Explanations { get; set; }
    }
}
