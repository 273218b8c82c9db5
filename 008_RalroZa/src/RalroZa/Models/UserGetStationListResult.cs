/*
 * Holds the JSON stations array; it stays null when the field is absent.
 */
namespace RalroZa.Models {
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class UserGetStationListResult {
        [JsonProperty(PropertyName = "stations")]
        public IEnumerable<Station> Stations { get; set; }
    }
}
