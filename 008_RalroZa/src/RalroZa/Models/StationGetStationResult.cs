/*
 * Station details result; AsStation returns this same object typed as Station.
 */
namespace RalroZa.Models {
    public class StationGetStationResult : Station {
        public Station AsStation() {
            return this;
        }
    }
}
