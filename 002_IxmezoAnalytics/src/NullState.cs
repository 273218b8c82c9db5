/*
 * Stands for having no data yet: playback start swaps in a fresh StateData, asks the communicator
 * for a listener id, then opens a session.
 */
namespace Ixmezo.Analytics
{
    using System;
    using System.Threading.Tasks;

    class NullState : BaseState
    {
        public NullState() { }
        public NullState(StateData data) : base(data) { }
        public NullState(StateData data, ITimeTracker timer) : base(data, timer) { }

        public override async Task NotifyPlaybackStarted()
        {
            this.Data = new StateData();

            string listenerId = await this.Communicator.CreateListenerId();

            // If the id is null or empty, the fresh data keeps no listener id and no session is
            // started.
            if (!String.IsNullOrEmpty(listenerId))
            {
                await this.Data.SetListenerId(listenerId);
                await this.StartSession();
            }
        }
    }
}
