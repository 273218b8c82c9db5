/*
 * Create station result; AsStation returns this same object as Station.
 */
namespace RalroZa.Models {
    public class StationCreateStationResult : Station {
        public Station AsStation() {
            return this;
        }
    }
}
