/*
 * Provides the default state behaviour that subclasses override. It holds the shared StateData, a
 * communicator and a timer; the communicator and timer are created on first read if none was
 * assigned. The three notification methods do nothing beyond yielding. StartSession takes a
 * listener id from the data, asks the communicator for a session id, stores a new Session and
 * starts play timing unless told to stay paused.
 */
using System;
using System.Threading.Tasks;
using Ixmezo.Analytics;

namespace Ixmezo.Analytics
{
    class BaseState : IState
    {
        private StateData data;
        private ICommunicator communicator;
        private ITimeTracker timer;

        /// <summary>
        /// This leaves Data null, so StartSession does nothing until Data is assigned.
        /// </summary>
        public BaseState() : this(null) { }

        public BaseState(StateData data) : this(data, new TimeUtility()) { }

        /// <summary>
        /// A null timer is accepted, because the Timer getter substitutes a TimeUtility when it is
        /// read.
        /// </summary>
        public BaseState(StateData data, ITimeTracker timer)
        {
            this.Data = data;
            this.Timer = timer;
        }

        public StateData Data
        {
            get { return data; }
            set { data = value; }
        }

        public ICommunicator Communicator
        {
            get{
                // A communicator assigned before the first read is used instead of the default
                // TritonCommunicator.
                if (communicator == null)
                {
                    communicator = new TritonCommunicator();
                }
                return communicator;
            }
            set{
                communicator = value;
            }
        }

        public ITimeTracker Timer
        {
            get
            {
                if (timer == null)
                {
                    timer = new TimeUtility();
                }
                return timer;
            }
            set
            {
                timer = value;
            }
        }

        public virtual async Task NotifyPlaybackStarted()
        {
            // Yielding makes the default completion asynchronous, so callers see the same await
            // behaviour as in overrides.
            await Task.Yield();
        }

        public virtual async Task NotifyPlaybackStopped()
        {
            await Task.Yield();
        }

        public virtual async Task NotifyBurstOpportunity()
        {
            await Task.Yield();
        }

        protected async Task StartSession(bool paused)
        {

            // Null Data, an empty listener id or an empty session id each end the method silently
            // and leave CurrentSession unchanged.
            if (this.Data != null)
            {
                string listenerId = await this.Data.GetListenerId();
                if (!String.IsNullOrEmpty(listenerId))
                {
                    string sessionId =  await this.Communicator.StartSession(listenerId);
                    if (!String.IsNullOrEmpty(sessionId))
                    {
                        this.Data.CurrentSession = new Session(sessionId);
                        // With paused true the session is stored but play is not started.
                        if (!paused)
                        {
                            this.Data.CurrentSession.Play(this.Timer);
                        }
                    }
                }
            }
        }

        protected async Task StartSession()
        {
            await this.StartSession(false);
        }
        
    }
}
