/*
 * Contract for per-session state: partner and user credentials, partner URLs, settings and a
 * listening timeout. It also covers isolated-storage persistence of the now-playing station
 * session and previous tracks, and a record of which user name the device is associated with.
 */
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Models;
using System.Collections.Generic;

namespace RalroZa.Helpers
{
    public interface ISessionManager
    {
        Settings Settings { get; }
        string PartnerId { get; set; }
        string PartnerAuthToken { get; set; }
        Urls PartnerUrls { get; set; }
        string UserAuthToken { get; set; }
        string UserId { get; set; }
        string UserName { get; set; }
        int ListeningTimeoutMinutes { get; set; }

        bool CanUserSkip(string stationToken);
        /// <summary>
        /// Returns earlier tracks as background-audio AudioTrack objects, looked up by station id.
        /// </summary>
        IEnumerable<AudioTrack> ReadPreviousTracksFromIsolatedStorage(string stationId);        
        void WriteStationSessionToIsolatedStorage(string stationId, string stationName, string stationArtUrl, bool isRunningInKidsCorner);
        string ReadNowPlayingStationId();
        void DeleteStationSession();
        void DeleteLockscreenSession();
        void SetDeviceAssociated(string userName);
        bool IsDeviceAssociated();
        void SetDeviceNotAssociated();
        string GetUserNameForAssociatedDevice();
        void SetShouldClearPlaylist();        
    }
}
