using System;
using System.Threading.Tasks;

namespace Ixmezo.Analytics
{
    /// <summary>
    /// Ixmezo.Analytics is the Component for communicating to Triton the reporting of events
    /// </summary>
    public class TritonTracker
    {
        private ITimeTracker timer;
        private ICommunicator communicator;
        private ITritonTrackerDelegate trackerDelegate;
        
        public TritonTracker() { }

        public TritonTracker(ITritonTrackerDelegate trackerDelegate)
            : this(trackerDelegate,new TritonCommunicator())
        {
        }

        public TritonTracker(ITritonTrackerDelegate trackerDelegate,ICommunicator communicator)
        : this(trackerDelegate, communicator, new TimeUtility())
        {
        }

        public TritonTracker(ITritonTrackerDelegate trackerDelegate, ITimeTracker timer)
            : this(trackerDelegate, new TritonCommunicator(), timer)
        {
        }

        public TritonTracker(ITritonTrackerDelegate trackerDelegate, ICommunicator communicator, ITimeTracker timer)
        {
            TrackerDelegate = trackerDelegate;
            this.communicator = communicator;
            // Replaces any Timer the communicator already had, so the communicator and this
            // tracker share one ITimeTracker. A null communicator throws here.
            this.communicator.Timer = timer;
            this.timer = timer;
        }

        public ITritonTrackerDelegate TrackerDelegate
        {
            // Reading a null delegate throws NoDelegateException, so no notification goes out
            // without one. The setter still accepts null.
            private get 
            {
                if (trackerDelegate == null)
                {
                    throw new NoDelegateException("No Delegate Found");
                }
                return trackerDelegate;
            }
            set 
            {
                trackerDelegate = value;
            }
        }
        
        /// <summary>
        /// NotifyPlaybackStarted announces the fact a user has started listening to a station.
        /// </summary>
        /// <returns>void</returns>
        public async Task NotifyPlaybackStarted()
        {
            // Only MalformedStateException and NoDelegateException reach the caller. Any other
            // exception from TrackerContext is swallowed, and the task completes normally.
            try 
            {
                // TrackerDelegate is read inside the try, so a missing delegate also passes
                // through these catch clauses.
                await TrackerContext.NotifyPlaybackStarted(TrackerDelegate,communicator,timer);
            }
            catch(MalformedStateException)
            {
                // Without these rethrow clauses, the general catch below would swallow state and
                // delegate errors. "throw;" keeps the original stack trace.
                throw;
            }
            catch(NoDelegateException)
            {
                throw;
            }
            catch(Exception)
            {
                //no-op default 
            }
        }

        /// <summary>
        /// This notification call has the responsibility of notifying Triton that the user has
        /// "stopped" playing that station. 
        /// </summary>
        /// <returns>void</returns>        
        public async Task NotifyPlaybackStopped()
        {
            try 
            {
                await TrackerContext.NotifyPlaybackStopped(TrackerDelegate,communicator,timer);
            }
            catch(MalformedStateException)
            {
                throw;
            }
            catch(NoDelegateException)
            {
                throw;
            }
            catch(Exception)
            {
                //no-op default 
            }
        }

        /// <summary>
        /// NotifyBurstOpportunity announces an opportunity for an ad burst to Triton.
        /// </summary>
        /// <returns>void</returns>        
        public async Task NotifyBurstOpportunity()
        {

            try 
            {
                await TrackerContext.NotifyBurstOpportunity(TrackerDelegate,communicator,timer);
            }
            catch(MalformedStateException)
            {
                throw;
            }
            catch(NoDelegateException)
            {
                throw;
            }
            catch(Exception)
            {
                //no-op default 
            }        
        }
    }
}
