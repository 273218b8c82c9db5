/*
 * Stands for active playback: stopping closes the current played period before a burst, and a
 * burst opportunity is followed by resuming play.
 */
namespace Ixmezo.Analytics
{
    using System;
    using System.Threading.Tasks;

    class PlayingState : BurstableState
    {
        public PlayingState() { }
        public PlayingState(StateData data) : base(data) { }
        public PlayingState(StateData data, ITimeTracker timer) : base(data, timer) { }

        public override async Task NotifyPlaybackStopped()
        {
            this.Data.CurrentSession.Stop(this.Timer);
            await base.NotifyBurstOpportunity();
        }

        public override async Task NotifyBurstOpportunity()
        {
            await base.NotifyBurstOpportunity();
            // Play is called again after the burst, so the session goes on recording playback once
            // the burst is done.
            this.Data.CurrentSession.Play(this.Timer);
        }
    }
}
