using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixmezo.Analytics;

namespace Ixmezo.Analytics
{
    class BurstableState : BaseState
    {
        public BurstableState() :base(){}

        public BurstableState(StateData data): base(data) { }

        public BurstableState(StateData data, ITimeTracker timer) : base(data, timer) { }

        /// <summary>
        /// How many minutes back from now a burst reaches.
        /// </summary>
        private static int largestBurstTime = 15;

        /// <summary>
        /// Data and CurrentSession must be set; they are read outside the try, so a failure there
        /// propagates.
        /// </summary>
        public override async Task NotifyBurstOpportunity()
        {
            DateTime now = this.Timer.GetNow();
            var playedPeriods = this.Data.CurrentSession.PlayedPeriods;
            var pings = new List<ping>();
            foreach (var period in playedPeriods)
            {
                bool createPings = false;
                DateTime startRange = DateTime.MinValue;
                DateTime endRange = DateTime.MaxValue;

                // For a period that started before the window, pings begin at now minus fifteen
                // minutes, and a period that ended before then yields none.
                if (period.Start.AddMinutes(largestBurstTime) < now)
                {
                    /* We want to create pings for anything within the range */
                    startRange = now.AddMinutes(-1 * largestBurstTime);
                    /*  We want to create pings up to the start and/or end time of this period */

                    if (!period.HasStopped())
                    {
                        /* Only create pings period has not stoped playing yet */
                        createPings = true;
                        endRange = now;
                    }
                    else if(period.End.AddMinutes(largestBurstTime) > now){
                        /* Only create pings if the end period is in range of now */
                        createPings = true;
                        endRange = period.End;
                    }
                }
                else
                {
                    /* Period started within range of now, so everything is in range... */
                    createPings = true;
                    startRange = period.Start;
                    if (period.HasStopped()) {
                        /* Period has stopped, so last ping is at end of period */
                        endRange = period.End;
                    }
                    else
                    {
                        /* Period Hasn't stopped, so last ping is at now */
                        endRange = now;   
                    }
                }

                if(createPings) {
                    DateTime time;
                    // One ping per minute from startRange up to and including endRange; 10:00:00
                    // to 10:02:30 gives 10:00, 10:01 and 10:02.
                    for (time = startRange; time <= endRange; time = time.AddMinutes(1))
                    {
                        ping minutePing = new ping();
                        minutePing.timestamp = this.Timer.GetMillisecondsSinceEpoch(time);
                        pings.Add(minutePing);
                    }
                    // Step back to the last ping emitted. endRange is added only if it differs, so
                    // 10:02:30 is added but an exact minute is not repeated.
                    DateTime timeMinusMinute = time.AddMinutes(-1);
                    long lastPingMillis = this.Timer.GetMillisecondsSinceEpoch(timeMinusMinute);
                    long endMillis = this.Timer.GetMillisecondsSinceEpoch(endRange);
                    if(lastPingMillis != endMillis)
                    {
                        ping endPing = new ping();
                        endPing.timestamp = endMillis;
                        pings.Add(endPing);
                    }
                }
            }

            // No pings means every period lies outside the window, so they are dropped.
            if (pings.Count == 0)
            {
                this.Data.CurrentSession.ClearPlayed();
            }
            else {
                try
                {
                    string listenerId = await this.Data.GetListenerId();
                    bool sent = await this.Communicator.SendBurst(listenerId, this.Data.CurrentSession.SessionId, now, pings);
                    // On failure or an exception the periods are kept, and the next opportunity
                    // rebuilds pings from them.
                    if (sent)
                    {
                        this.Data.CurrentSession.ClearPlayed();
                    }
                
                }
                catch
                {
                    /* Couldn't send burst. Leave it in current session for now */
                }
            }
        }

    }
    
}
