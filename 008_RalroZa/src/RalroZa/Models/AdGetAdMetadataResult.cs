/*
 * Ad metadata result; AsAdMetadata returns this same object as its base type.
 */
namespace RalroZa.Models {
    public class AdGetAdMetadataResult : AdMetadata {
        public AdMetadata AsAdMetadata() {
            return this;
        }
    }
}
