/*
 * Add-music response treated as null-equivalent whenever Status is null, empty or only whitespace.
 */
namespace RalroZa.Models {
    using System;
    using Helpers;

    public class StationAddMusicResponse : BaseResponse, INullEquivalentAware {
        public bool IsNullEquivalent() {
            return String.IsNullOrWhiteSpace(Status);
        }
    }
}
