namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// Addresses the partner login hands out.
    /// </summary>
    public class Urls {
        [JsonProperty(PropertyName = "autoComplete")]
        public string AutoComplete { get; set; }
    }
}
