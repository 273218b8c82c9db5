/*
 * Read from the genre stations reply: a category name plus the stations listed under it.
 */
namespace RalroZa.Models {
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// A genre and its stations.
    /// </summary>
    public class Category {
        [JsonProperty(PropertyName = "categoryName")]
        public string CategoryName { get; set; }

        /// <summary>
        /// Null when the JSON has no stations key.
        /// </summary>
        [JsonProperty(PropertyName = "stations")]
        public IEnumerable<CategoryStation> Stations { get; set; }
    }
}
