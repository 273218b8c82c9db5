/*
 * Result of the filter query: whether explicit content filtering is on.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class ExplicitContentFilterResult {
        [JsonProperty(PropertyName = "isExplicitContentFilterEnabled")]
        public bool IsExplicitContentFilterEnabled { get; set; }
    }
}
