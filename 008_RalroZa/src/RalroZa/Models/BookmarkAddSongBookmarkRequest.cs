/*
 * Request body that bookmarks a song: the user auth token and the token of the track to bookmark.
 */
namespace RalroZa.Models {
    using Newtonsoft.Json;

    public class BookmarkAddSongBookmarkRequest : BaseRequest {
        [JsonProperty(PropertyName = "userAuthToken")]
        public string UserAuthToken { get; set; }

        [JsonProperty(PropertyName = "trackToken")]
        public string TrackToken { get; set; }
    }
}
