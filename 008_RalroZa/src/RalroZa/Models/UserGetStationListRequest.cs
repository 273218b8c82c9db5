/*
 * Request body for fetching the user's station list, serialized under the JSON names in its
 * attributes. The constructor presets every field except UserAuthToken: art URLs and genres
 * included, sort on dateCreated in desc order, and art size UP_TO_W500H500. Each stays settable
 * before the request is sent.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class UserGetStationListRequest : BaseRequest {
        public UserGetStationListRequest() {
            IncludeStationArtUrl = true;
            IncludeStationGenre = true;
            SortField = "dateCreated";
            SortOrder = "desc";
            StationArtSize = "UP_TO_W500H500";
        }

        [JsonProperty(PropertyName = "includeStationArtUrl")]
        public bool IncludeStationArtUrl { get; set; }

        [JsonProperty(PropertyName = "includeStationGenre")]
        public bool IncludeStationGenre { get; set; }

        [JsonProperty(PropertyName = "sortField")]
        public string SortField { get; set; }

        [JsonProperty(PropertyName = "sortOrder")]
        public string SortOrder { get; set; }

        [JsonProperty(PropertyName = "stationArtSize")]
        public string StationArtSize { get; set; }

        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }
    }
}
