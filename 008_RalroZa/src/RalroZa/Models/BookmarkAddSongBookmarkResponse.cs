/*
 * Bookmark reply carries only the envelope; a blank status makes it null-equivalent.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;

    public class BookmarkAddSongBookmarkResponse : BaseResponse, INullEquivalentAware {
        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
