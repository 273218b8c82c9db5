/*
 * Supplies the current time and millisecond offsets from the epoch.
 */
using Microsoft.AppStudio.Phone;
using System;

namespace Ixmezo.Analytics
{
    public interface ITimeTracker
    {
        long GetMillisecondsSinceEpoch(DateTime startTime);

        DateTime GetNow();
    }
}
