namespace RalroZa.Models {
    using Helpers;

    /// <summary>
    /// The now-playing station as the session saved it; StationId holds its station token.
    /// </summary>
    public class CurrentStation {
        private CurrentStation(string stationId) {
            StationId = stationId;
        }

        public string StationId { get; private set; }

        public bool IsEmpty {
            get { return string.IsNullOrEmpty(StationId); }
        }

        /// <summary>
        /// Restores the saved session along with the station.
        /// </summary>
        public static CurrentStation LoadNowPlayingStation() {
            return new CurrentStation(SessionHelper.ReadStationSessionFromIsolatedStorage());
        }

        public bool CanSkipStation() {
            return SessionHelper.CanUserSkip(StationId);
        }

        public bool Matches(CurrentStation other) {
            return other != null && StationId == other.StationId;
        }
    }
}
