/*
 * Stands for paused playback: a restart within the three-minute timeout resumes the current
 * session, a later restart opens a new one, and bursts are allowed only inside that window.
 */
namespace Ixmezo.Analytics
{
    using System;
    using System.Threading.Tasks;
    
    class PausedState : BurstableState
    {
        public PausedState() { }
        public PausedState(StateData data) : base(data) { }
        public PausedState(StateData data, ITimeTracker timer) : base(data, timer) { }

        public override async Task NotifyPlaybackStarted()
        {
            DateTime now = this.Timer.GetNow();
            PlayedPeriod lastPlayed = this.Data.CurrentSession.GetLastPlayed();

            // A new session needs a stopped last period older than the timeout: stop at 10:00 and
            // play at 10:04 starts a session, while play at 10:02 resumes.
            if (lastPlayed != null && lastPlayed.HasStopped() && lastPlayed.End.AddMinutes(timeout) < now)
            {
                await this.StartSession();
            }
            else
            {
                this.Data.CurrentSession.Play(this.Timer);
            }
        }

        public override async Task NotifyBurstOpportunity()
        {
            DateTime now = this.Timer.GetNow();
            PlayedPeriod lastPlayed = this.Data.CurrentSession.GetLastPlayed();

            // At exactly the timeout both checks fail, so playback resumes but no burst is sent.
            if (lastPlayed != null && lastPlayed.HasStopped() && lastPlayed.End.AddMinutes(timeout) > now)
            {
                await base.NotifyBurstOpportunity();
            }
        }

        private static int timeout = 3; // minutes
    }
}
