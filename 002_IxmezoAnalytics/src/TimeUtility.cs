/*
 * Provides the clock behind ITimeTracker. It reads the current UTC time and measures milliseconds
 * from 1970-01-01.
 */
using System;

namespace Ixmezo.Analytics
{
    public class TimeUtility : ITimeTracker
    {
        private static readonly DateTime ReferenceDate = new DateTime(1970, 1, 1);

        /// <see cref="ITimeTracker.GetMillisecondsSinceEpoch(DateTime)" />
        public long GetMillisecondsSinceEpoch(DateTime startTime)
        {
            // DateTime subtraction ignores Kind, so pass a UTC value. The cast truncates
            // fractions: 1970-01-01 00:00:01.5 gives 1500.
            return (long)(startTime - ReferenceDate).TotalMilliseconds;
        }

        /// <see cref="ITimeTracker.GetNow()" />
        public DateTime GetNow()
        {
            return DateTime.UtcNow;
        }
    }
}
