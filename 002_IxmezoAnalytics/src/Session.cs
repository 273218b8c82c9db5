using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixmezo.Analytics
{
    /// <summary>
    /// Play Session Information with current play state and the different played periods
    /// </summary>
    [DataContract]
    internal class Session
    {
        #region Default constructor

        public Session() : this(null)
        {
        }

        public Session(string sessionId)
        {
            SessionId = sessionId;

            PlayedPeriods = new List<PlayedPeriod>();
        }

        #endregion

        /// <summary>
        /// Current SessionId (Store the session ID in case the application is in background)
        /// </summary>
        [DataMember]
        public string SessionId
        {
            get; set;
        }

        /// <summary>
        /// List of play periods (If pause we check that the PlayedPeriod has stop to know that we are in pause mode)
        /// </summary>
        [DataMember]
        public List<PlayedPeriod> PlayedPeriods
        {
            get; set;
        }

        /// <summary>
        /// Check is we are in pause mode, base on the session and the last PlayedPeriod
        /// </summary>
        /// <returns>true means that we are in pause mode</returns>
        public bool IsPaused()
        {
            var last = GetLastPlayed();
            // An empty or null period list counts as paused, so a new session starts paused.
            return last == null || last.HasStopped();
        }

        /// <summary>
        /// Stop the session
        /// </summary>
        /// <param name="timer">Timer to know the current date</param>
        public void Stop(ITimeTracker timer)
        {
            // Only an open period is stopped, so a second Stop never moves an existing End time.
            if (!IsPaused())
            {
                var last = GetLastPlayed();

                // Guard against a null last period returned by GetLastPlayed.
                if (last != null)
                {
                    last.Stop(timer);
                }
            }
        }

        /// <summary>
        /// Play/Resumse the session
        /// </summary>
        /// <param name="timer">Timer to know the current date</param>
        public void Play(ITimeTracker timer)
        {
            // Only paused sessions gain a period, so repeated Play calls never open overlapping
            // periods.
            if (IsPaused())
            {
                PlayedPeriods.Add(new PlayedPeriod(timer));
            }
        }

        /// <summary>
        /// Get the last played (if we are in pause it will be the latest period that has stopped)
        /// </summary>
        /// <returns>The last PlayedPeriod</returns>
        public PlayedPeriod GetLastPlayed()
        {
            // The list can be null after deserialization, since the constructor does not run then;
            // null and empty both yield no period.
            if (PlayedPeriods != null && PlayedPeriods.Count > 0) 
            {
                return PlayedPeriods[PlayedPeriods.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Clear the current list of periods
        /// </summary>
        public void ClearPlayed()
        {
            // A null list is left as it is rather than being created.
            if (PlayedPeriods != null) 
            {
                PlayedPeriods.Clear();
            }
        }
    }
}
