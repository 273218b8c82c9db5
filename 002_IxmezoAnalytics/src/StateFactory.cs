/*
 * Rebuilds the tracker's current state object from the delegate's stored JSON string and saves it
 * back. GetCurrentState parses the string, resolves the listener id (possibly from storage) and
 * picks a state by checking the id, then the session, then whether the session is paused. Save
 * reverses this by serializing the state's Data through the delegate.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace Ixmezo.Analytics
{
    static class StateFactory
    {
        public async static Task<IState> GetCurrentState(ITritonTrackerDelegate trackerDelegate, ITimeTracker timer)
        {
            // A malformed string throws MalformedStateException, which is not caught here.
            var stateData = StateParser.ParseStateString(trackerDelegate.GetState());

            // Empty input parses to a fresh StateData, so this is null only when the JSON itself
            // decodes to null.
            if (stateData != null)
            {
                var listenerId = await stateData.GetListenerId();
                if (listenerId != null)
                {
                    if(stateData.CurrentSession == null)
                    {
                        return new NoSessionState(stateData, timer);
                    }

                    if(stateData.CurrentSession.IsPaused())
                    {
                        return new PausedState(stateData, timer);
                    }

                    return new PlayingState(stateData, timer);
                }
            }

            // fall through case
            return new NullState(stateData, timer);
        }

        public static void Save(IState state, ITritonTrackerDelegate trackerDelegate)
        {
            trackerDelegate.SaveState(StateParser.SerializeState(state.Data));
        }
    }
}
