/*
 * Stands for stored data with no open session: when playback starts it opens a new session through
 * the base class.
 */
namespace Ixmezo.Analytics
{
    using System;
    using System.Threading.Tasks;

    class NoSessionState : BaseState
    {
        public NoSessionState() { }
        public NoSessionState(StateData data) : base(data) { }
        public NoSessionState(StateData data, ITimeTracker timer) : base(data, timer) { }

        public override async Task NotifyPlaybackStarted()
        {
            await this.StartSession();
        }
    }
}
