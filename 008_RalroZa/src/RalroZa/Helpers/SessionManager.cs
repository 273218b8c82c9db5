using System;
using System.Windows;
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Models;
using System.Collections.Generic;

namespace RalroZa.Helpers
{
    /// <summary>
    /// Keeps the state of the current session.
    /// </summary>
    public class SessionManager : ISessionManager
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static readonly SessionManager SessionManagerInstance = new SessionManager();

        /// <summary>
        /// Private Constructor to restrict instantiation externally
        /// </summary>
        private SessionManager() { }
        
        /// <summary>
        /// Single instance of the Session manager
        /// </summary>
        public static SessionManager Instance
        {
            // The instance is created once by the static field initializer, so every caller shares
            // the same stored session.
            get { return SessionManagerInstance; }
        }

        /// <summary>
        /// Fetch settings from isolated storage
        /// </summary>
        public Settings Settings
        {
            get
            {
                // Read-only here; the settings come from SessionHelper and no setter is exposed.
                return SessionHelper.Settings;
            }
        }

        /// <summary>
        /// Gets or sets PartnerId for the current session which is stored in Isolated storage
        /// </summary>
        public string PartnerId 
        {
            get
            {
                // Stored through SessionHelper, so the value outlives this object and is shared by
                // every caller.
                return SessionHelper.PartnerId;
            }
            set
            {
                SessionHelper.PartnerId = value;
            }
        }

        /// <summary>
        /// Gets or sets PartnerAuthToken for the current session which is stored in Isolated storage
        /// </summary>
        public string PartnerAuthToken 
        {
            get
            {
                return SessionHelper.PartnerAuthToken;
            }
            set
            {
                SessionHelper.PartnerAuthToken = value;
            }
        }

        /// <summary>
        /// Ixmezo urls returned by partnerlogin call.
        /// </summary>
        public Urls PartnerUrls
        {
            get
            {
                return SessionHelper.PartnerUrls;
            }
            set
            {
                // Replaces the stored urls as a whole; this class keeps no copy of its own.
                SessionHelper.PartnerUrls = value;
            }
        }

        /// <summary>
        /// Gets or sets UserAuthToken for the current session which is stored in Isolated storage
        /// </summary>
        public string UserAuthToken 
        {
            get
            {
                return SessionHelper.UserAuthToken;
            }
            set
            {
                // Both null and whitespace-only values clear the stored authentication info
                // instead of saving an empty token.
                if (string.IsNullOrWhiteSpace(value))
                {
                    SessionHelper.ClearAuthenticationInfo();
                }
                else
                {
                    // Only a non-blank token reaches SessionHelper.SetAuthenticationToken.
                    SessionHelper.SetAuthenticationToken(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets UserId for the current session which is stored in Isolated storage
        /// </summary>
        public string UserId 
        {
            get
            {
                return SessionHelper.UserId;
            }
            set
            {
                SessionHelper.UserId = value;
            }
        }

        /// <summary>
        /// Returns the time the current station should play for if the app is closed.
        /// </summary>
        public int ListeningTimeoutMinutes
        {
            get
            {
                // Both the read and the write go through SessionHelper, so the stored timeout is
                // the only copy.
                return SessionHelper.GetListeningTimeoutMinutes();
            }
            set
            {
                SessionHelper.SetListeningTimeoutMinutes(value);
            }
        }

        /// <summary>
        /// Gets or Sets the UserName for the current session
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Checks if user is eligible to skip tracks based on skip limits.
        /// </summary>
        /// <param name="stationToken">StationToken to check station details like skip limits.</param>
        /// <returns>True if user can skip. False otherwise. Returns true if station details are not stored in Isolated storage.</returns>
        public bool CanUserSkip(string stationToken)
        {
            // The rule is in SessionHelper; the documented result is true when no station details
            // are stored.
            return SessionHelper.CanUserSkip(stationToken);
        }

        /// <summary>
        /// Returns the tracks which are currently having in the playlist.
        /// </summary>
        public IEnumerable<AudioTrack> ReadPreviousTracksFromIsolatedStorage(string stationId)
        {
            return SessionHelper.ReadPreviousTracksFromIsolatedStorage(stationId);
        }

        /// <summary>
        /// Writes the tracks identified by the stationId to the Isolated storage.
        /// </summary>
        public void WriteStationSessionToIsolatedStorage(string stationId, string stationName, string stationArtUrl, bool isRunningInKidsCorner)
        {
            // The kids corner flag is stored with the station session along with its id, name and
            // art url.
            SessionHelper.WriteStationSessionToIsolatedStorage(stationId, stationName, stationArtUrl, isRunningInKidsCorner);
        }

        /// <summary>
        /// Returns the current running station based on the information stored in the Isolated storage
        /// </summary>
        /// <returns>Returns the StationId if the information is available, otherwise null</returns>
        public string ReadNowPlayingStationId()
        {
            // Null means no station session is stored, for example after DeleteStationSession.
            return SessionHelper.ReadNowPlayingStationId();
        }

        /// <summary>
        /// Deletes the station information which is stored in the Isolated storage
        /// </summary>
        public void DeleteStationSession()
        {
            SessionHelper.DeleteStationSession();
        }

        /// <summary>
        /// Clears lockscreen album art image in isolated storage.
        /// </summary>
        public void DeleteLockscreenSession()
        {
            SessionHelper.DeleteLockscreenSession();
        }

        /// <summary>
        /// Sets the Device as associated with Username in IsolatedStorage if not already.
        /// </summary>
        /// <param name="userName">UserName for the Device.</param>
        public void SetDeviceAssociated(string userName)
        {
            // The user name passed here is the one GetUserNameForAssociatedDevice later returns.
            SessionHelper.SetDeviceAssociated(userName);
        }

        /// <summary>
        /// Checks if device is associated.
        /// </summary>
        /// <returns>Returns true if the Device is Associated. Otherwise false.</returns>
        public bool IsDeviceAssociated()
        {
            return SessionHelper.IsDeviceAssociated();
        }

        /// <summary>
        /// Sets the Device as NOT associated with Username in IsolatedStorage if not already.
        /// </summary>
        public void SetDeviceNotAssociated()
        {
            SessionHelper.SetDeviceNotAssociated();
        }

        /// <summary>
        /// Gets the username for the associated device.
        /// </summary>
        /// <returns>Username if device is associated, otherwise NULL string.</returns>
        public string GetUserNameForAssociatedDevice()
        {
            return SessionHelper.GetUserNameForAssociatedDevice();
        }

        /// <summary>
        /// Sets a flag in Isolated storage that current playlist session needs to be refreshed.
        /// </summary>
        public void SetShouldClearPlaylist()
        {
            // Only sets a flag; the playlist is cleared later by whatever reads that flag.
            SessionHelper.SetShouldClearPlaylist();
        }
    }
}
