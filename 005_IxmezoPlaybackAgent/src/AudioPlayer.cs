using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Services;
using Microsoft.AppStudio.Phone.Audio.Services;
using Microsoft.Phone.BackgroundAudio;

namespace Ixmezo.PlaybackAgent
{
    /// <summary>
    /// Provides default playback management for a Media app.
    /// </summary>
    /// <remarks>
    /// If you are deriving from this class, you should:
    /// 1. Override the OnXXXXXX methods to add and process your custom events.
    /// 2. Provide track management.
    /// </remarks>
    public class AudioPlayer : AudioPlayerAgent, IDisposable
    {
        /// <summary>
        /// The services of <see cref="BackgroundAgentProxy"/>.
        /// </summary>
        private static readonly IAudioAgentServices AgentServices;

        /// <summary>
        /// The services of <see cref="BackgroundAgentProxy"/>.
        /// </summary>
        private static readonly IAudioCoreServices CoreServices;

        /// <summary>
        ///   The counter of this player's active instances.
        /// </summary>
        private static long activeInstanceCount;

        /// <summary>
        ///   The counter of this player's total instances during app lifetime.
        /// </summary>
        private static long totalInstanceCount;

        /// <summary>
        ///   The proxy object used to route the agent calls to
        ///   <see cref="AudioPlayer" />.
        /// </summary>
        private readonly IBackgroundAgentProxy proxy;

        /// <summary>
        ///   The number allocate to this instance.
        /// </summary>
        private readonly long instanceNumber;

        /// <summary>
        /// The time stopwatch
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Initializes static members of the <see cref="AudioPlayer"/> class.
        /// </summary>
        static AudioPlayer()
        {
            // Created once per process and shared by every agent instance, so each event sees the
            // same services whichever instance handles it.
            CoreServices = new AudioCoreServices();
            AgentServices = new AudioAgentServices(null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioPlayer"/> class.
        /// </summary>
        public AudioPlayer()
        {
            // Increment returns the new value, so the first instance is numbered 1. Interlocked
            // keeps numbers unique if instances are built on different threads.
            long current = Interlocked.Increment(ref totalInstanceCount);
            // Balanced by the single decrement in Dispose(bool), reached from either Dispose or
            // the finalizer.
            Interlocked.Increment(ref activeInstanceCount);
            this.instanceNumber = current;

            // Times this instance from construction until the finish callback stops it.
            this.stopwatch = new Stopwatch();
            this.stopwatch.Start();
            
            // Each instance gets its own proxy, but all proxies are built over the shared static
            // services.
            this.proxy = new BackgroundAudioAgent(
                AgentServices.BackgroundErrors,
                AgentServices.AudioData,
                CoreServices.StorageService,
                AgentServices.ActionFactory,
                AgentServices.AudioEventListeners);
        }

        #region IDisposable Members
        /// <summary>
        /// The destructor.
        /// </summary>
        ~AudioPlayer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Deterministically release all the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running Dispose(false) as well, which would decrement the
            // active count a second time.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        ///   Called when the agent request is cancelled.
        /// </summary>
        protected override void OnCancel()
        {
            this.proxy.OnCancel(base.OnCancel);
        }

        /// <summary>
        ///   Called when the user defined <see cref="AudioPlayerAgent.OnError" />
        ///   is about to be invoked.
        /// </summary>
        /// <param name="player">The background audio player.</param>
        /// <param name="track">The track playing at the time the action was
        ///   requested.</param>
        /// <param name="error">The error that occurred.</param>
        /// <param name="isFatal">Whether the error is fatal and the
        ///   <see cref="BackgroundAudioPlayer" /> cannot continue
        ///   playback.</param>
        protected override void OnError(
            BackgroundAudioPlayer player,
            AudioTrack track,
            Exception error,
            bool isFatal)
        {
            // No finish callback is passed here, unlike play-state and user-action events;
            // completion is left to the proxy or the base handler.
            this.proxy.OnError(player, track, error, isFatal, base.OnError);
        }

        /// <summary>
        ///   Called when the user defined
        ///   <see cref="AudioPlayerAgent.OnPlayStateChanged" /> is about to be
        ///   invoked.
        /// </summary>
        /// <param name="player">The background audio player.</param>
        /// <param name="track">The track playing at the time of the player
        ///   state change.</param>
        /// <param name="playState">The state not the player.</param>
        protected override void OnPlayStateChanged(
            BackgroundAudioPlayer player,
            AudioTrack track,
            PlayState playState)
        {
            // The finish callback must run once the event is handled; it is the one that calls
            // NotifyComplete.
            this.proxy.OnPlayStateChanged(
                player,
                track,
                playState,
                base.OnPlayStateChanged,
                this.GetAgentFinished("OnPlayStateChanged", playState));

            // Close runs only after the proxy has handled the event, so the shutdown state still
            // reaches it while the services are open. AgentServices is static and readonly, so it
            // is not recreated for later instances in the same process.
            if (playState == PlayState.Shutdown)
            {
                AgentServices.Close();
            }
        }

        /// <summary>
        ///   Called when the user defined <see cref="AudioPlayerAgent.OnUserAction" />
        ///   is about to be invoked.
        /// </summary>
        /// <param name="player">The background audio player.</param>
        /// <param name="track">The track playing at the time the action was
        ///   requested.</param>
        /// <param name="action">The action the user has requested.</param>
        /// <param name="param">Data that is associated with the action.</param>
        protected override void OnUserAction(
            BackgroundAudioPlayer player,
            AudioTrack track,
            UserAction action,
            object param)
        {
            this.proxy.OnUserAction(player, track, action, param, base.OnUserAction, this.GetAgentFinished("OnUserAction", action));
        }

        /// <summary>
        /// Deterministically clean up the resources used by this instance if
        /// <paramref name="disposing" /> is True, otherwise finalize this
        /// instance.
        /// </summary>
        /// <param name="disposing">True to deterministically clean up this
        ///   instance.</param>
        protected void Dispose(bool disposing)
        {
            Interlocked.Decrement(ref activeInstanceCount);
        }

        /// <summary>
        /// Gets the agent action finished.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="param">The extra param.</param>
        /// <returns>The action to call when agent is finished</returns>
        private Action GetAgentFinished(string eventName, object param)
        {
            return () =>
            {
                try
                {
                    this.stopwatch.Stop();
                    // Signals the system that this event is done. Stopping the stopwatch first
                    // keeps the time it records free of the completion call.
                    this.NotifyComplete();
                }
                catch (Exception)
                {
                    throw;
                }
            };
        }
    }
}
