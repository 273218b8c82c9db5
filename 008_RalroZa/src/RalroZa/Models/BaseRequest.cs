namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// Fields every encrypted request carries.
    /// </summary>
    public class BaseRequest {
        [JsonProperty(PropertyName = "syncTime")]
        public int SyncTime { get; set; }
    }
}
