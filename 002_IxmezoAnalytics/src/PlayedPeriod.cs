using System;
using System.Runtime.Serialization;

namespace Ixmezo.Analytics
{
    /// <summary>
    /// Record a period of time, store the start and the end.
    /// </summary>
    [DataContract]
    internal class PlayedPeriod
    {
        public PlayedPeriod(ITimeTracker timer)
        {
            Start = timer.GetNow();
            // DateTime.MinValue marks a period still playing; HasStopped relies on this sentinel.
            End = DateTime.MinValue;
        }

        /// <summary>
        /// Copies Start and End into a new instance, so stopping the copy leaves the source open.
        /// </summary>
        public PlayedPeriod(PlayedPeriod copy)
        {
            Start = copy.Start;
            End = copy.End;
        }

        /// <summary>
        /// Start time
        /// </summary>
        [DataMember]
        public DateTime Start
        {
            get; set;
        }

        /// <summary>
        /// End time
        /// </summary>
        [DataMember]
        public DateTime End
        {
            get; set;
        }

        /// <summary>
        /// Stop the PlayedPeriod
        /// </summary>
        /// <param name="timer">Timer to know the current date</param>
        public void Stop(ITimeTracker timer)
        {
            // A clock reading equal to DateTime.MinValue would leave the period looking open.
            End = timer.GetNow();
        }

        /// <summary>
        /// Check that the end time is defined to know if we are active or not
        /// </summary>
        /// <returns>true means that the period has stopped</returns>
        public bool HasStopped()
        {
            // Any End other than MinValue counts as stopped, even one earlier than Start.
            return End != DateTime.MinValue;
        }
    }
}
