/*
 * Routes each playback or burst event through a stored tracking state. Every method loads the
 * current state from StateFactory and gives it the caller's communicator. It then awaits that
 * state's handler for the event and saves the state through the delegate.
 */
using System.Threading.Tasks;

namespace Ixmezo.Analytics
{
    internal static class TrackerContext
    {
        public async static Task NotifyPlaybackStarted(ITritonTrackerDelegate trackerDelegate, ICommunicator communicator, ITimeTracker timer)
        {
            IState state = await StateFactory.GetCurrentState(trackerDelegate, timer);

            state.Communicator = communicator;

            await state.NotifyPlaybackStarted();

            // Save runs only after the handler completes, so whatever the state recorded is
            // persisted. If the handler throws, nothing is saved.
            StateFactory.Save(state, trackerDelegate);
        }

        public async static Task NotifyPlaybackStopped(ITritonTrackerDelegate trackerDelegate, ICommunicator communicator, ITimeTracker timer)
        {
            IState state = await StateFactory.GetCurrentState(trackerDelegate, timer);

            state.Communicator = communicator;

            await state.NotifyPlaybackStopped();

            StateFactory.Save(state, trackerDelegate);
        }

        public async static Task NotifyBurstOpportunity(ITritonTrackerDelegate trackerDelegate, ICommunicator communicator, ITimeTracker timer)
        {
            IState state = await StateFactory.GetCurrentState(trackerDelegate, timer);

            state.Communicator = communicator;

            await state.NotifyBurstOpportunity();

            StateFactory.Save(state, trackerDelegate);
        }
    }
}
