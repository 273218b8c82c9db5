namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// A playlist item that is an ad; its details come from ad.getAdMetadata.
    /// </summary>
    public class Ad : BaseTrackOrAd, IAd {
        [JsonProperty(PropertyName = "adToken")]
        public string AdToken { get; set; }
    }
}
