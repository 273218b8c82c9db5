/*
 * Categories of the genre stations reply; null when the JSON has no categories key.
 */
namespace RalroZa.Models {
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class StationGetGenreStationsResult {
        [JsonProperty(PropertyName = "categories")]
        public IEnumerable<Category> Categories { get; set; }
    }
}
