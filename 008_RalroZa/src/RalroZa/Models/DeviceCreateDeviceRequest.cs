/*
 * Request body for registering a device, carrying the partner admin auth token and describing the
 * device by model, description and version string; syncTime comes from BaseRequest.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class DeviceCreateDeviceRequest : BaseRequest {
        [JsonProperty(PropertyName = "partnerAdminAuthToken")]
        public string PartnerAdminAuthToken { get; set; }

        [JsonProperty(PropertyName = "deviceModel")]
        public string DeviceModel { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
