namespace RalroZa.Models {
    using Newtonsoft.Json;

    /// <summary>
    /// The service's envelope: "ok" or "fail" with an error code and message.
    /// </summary>
    public class BaseResponse {
        [JsonProperty(PropertyName = "stat")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        public bool IsSuccess() {
            return Status == "ok";
        }
    }
}
