/*
 * One station inside a genre category; the JSON keys stationName and stationId are renamed to Name
 * and Id, while the token keeps its name.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class CategoryStation {
        [JsonProperty(PropertyName = "stationToken")]
        public string StationToken { get; set; }

        [JsonProperty(PropertyName = "stationName")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "stationId")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "artUrl")]
        public string ArtUrl { get; set; }
    }
}
