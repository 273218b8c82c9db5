/*
 * A reply with no result data, null-equivalent when Status is null, empty or whitespace.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;

    public class UserSleepSongResponse : BaseResponse, INullEquivalentAware {
        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
