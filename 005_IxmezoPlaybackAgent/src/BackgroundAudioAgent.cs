#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppStudio.Phone;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.Events;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.PlayStateActions;
using Microsoft.AppStudio.Phone.Audio.Data;
using Microsoft.AppStudio.Phone.BackgroundErrors;
using Microsoft.AppStudio.Phone.Extensions;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using RalroZa;
using RalroZa.Helpers;
using RalroZa.Models;
using RalroZa.SleepFunction;
#endregion

namespace Ixmezo.PlaybackAgent
{
    /// <summary>
    /// Receives each background audio callback and hands it to an action chosen by the factory, so
    /// the callbacks hold no playback logic of their own.
    /// </summary>
    public class BackgroundAudioAgent : IBackgroundAgentProxy
    {
        #region Variables

        /// <summary>
        /// BackgroundErrorKey: used with BackgroundErrors
        /// </summary>
        private const string BackgroundErrorKey = "AudioPlayerError";

        /// <summary>
        /// BackgroundErrorApplicationName: used with BackgroundErrors
        /// </summary>
        private const string BackgroundErrorApplicationName = "Ixmezo";

        /// <summary>
        /// Factory used to create IBackgroundAudioUserAction and IBackgroundAudioPlayStateAction
        /// </summary>
        private readonly IActionFactory actionFactory;

        /// <summary>
        /// audioEventService: Audio event handler 
        /// </summary>
        private readonly IAudioEventService audioEventService;

        /// <summary>
        /// backgroundErrorHandler: handles errors raised by the background audio player
        /// </summary>
        private readonly IBackgroundErrorHandler backgroundErrorHandler;

        /// <summary>
        /// Audio data used to extract information from the isolated storage and saved to it
        /// </summary>
        private readonly IAudioData audioData;

        /// <summary>
        /// State: Contains audio settings used through all the agent
        /// </summary>
        private readonly AudioPlayerState state;

        /// <summary>
        /// Error reporter
        /// </summary>
        private readonly IBackgroundErrorReporter backgroundErrors;

        /// <summary>
        /// True only when this agent created the error reporter itself, so it closes only a
        /// reporter it owns, on shutdown.
        /// </summary>
        private readonly bool needToCloseErrorReporter;
        /// <summary>
        /// Station, playlist holder and model are built once here and shared by the factory and the
        /// error handler, so every action sees the same instances.
        /// </summary>
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder playlistHolder;
        private readonly IIxmezoModel model;

        #endregion

        #region Constructor

        /// <summary>
        /// Overloaded Constructor to use IAudioData, IIsolatedStorageService to easily unit test
        /// </summary>
        /// <param name="backgroundErrors">Desired IBackgroundErrorReporter to use or null</param>
        /// <param name="audioData">Desired IAudioData to use or null</param>
        /// <param name="storageService">Desired IIsolatedStorageService to use or null</param>
        /// <param name="actionFactory">Desired IActionFactory to use or null</param>
        /// <param name="audioEventService">Desired IAudioEventService to use or null</param>
        /// <param name="backgroundErrorHandler">Desired IBackgroundErrorHandler to use or null</param>
        public BackgroundAudioAgent(
            IBackgroundErrorReporter backgroundErrors = null,
            IAudioData audioData = null,
            IIsolatedStorageService storageService = null,
            IActionFactory actionFactory = null,
            IAudioEventService audioEventService = null,
            IBackgroundErrorHandler backgroundErrorHandler = null)
        {
            // Lazy instantiation. The reference to the class will still be passed and resolved, but it won't be instantiated unless it is strictly necessary.
            var storageLazy = new Lazy<IIsolatedStorageService>(() => storageService ?? new IsolatedStorageService());

            // A reporter that is passed in belongs to the caller and is never closed here.
            this.backgroundErrors = backgroundErrors;

            if (this.backgroundErrors == null)
            {
                // supports unit testing on the BackgroundAudioAgent
                needToCloseErrorReporter = true;
                this.backgroundErrors = new BackgroundErrorReporter(storageLazy.Value,
                    BackgroundErrorApplicationName,
                    BackgroundErrorKey);
            }

            // Reading storageLazy.Value here creates the default storage service whenever
            // audioData is null, even if a reporter was supplied.
            this.audioData = audioData ?? new AudioData(storageLazy.Value);
            // The playlist is loaded by the now-playing station's id, so the station must be
            // loaded first.
            this.currentStation = CurrentStation.LoadNowPlayingStation();
            var playlist = SessionHelper.ReadPlaylistFromIsolatedStorage(
                currentStation.StationId
                );
            playlistHolder = new PlaylistHolder(playlist);
            state = AudioPlayerState.GetAudioPlayerState();
            model = new RealIxmezoModel();
            SessionHelper.ReadStationSessionFromIsolatedStorage();
            // A factory that is passed in replaces the defaults, and then currentStation,
            // playlistHolder, model and state reach it only through the error handler.
            this.actionFactory = actionFactory ?? new IxmezoActionFactory(currentStation, playlistHolder, model, state);
            this.audioEventService = audioEventService ?? new AudioEventService(null);
            this.backgroundErrorHandler = backgroundErrorHandler ?? new BackgroundErrorHandler(playlistHolder, currentStation, model, state);
        }

        /// <summary>
        /// Overload constructor to use IAudioEventListener to unit test
        /// </summary>
        /// <param name="backgroundErrors">Desired IBackgroundErrorReporter to use or null</param>
        /// <param name="audioData">Desired IAudioData to use or null</param>
        /// <param name="storageService">Desired IIsolatedStorageService to use or null</param>
        /// <param name="actionFactory">Desired IActionFactory to use or null</param>
        /// <param name="audioListeners">Desired IEnumerable</param>
        public BackgroundAudioAgent(IBackgroundErrorReporter backgroundErrors = null,
            IAudioData audioData = null,
            IIsolatedStorageService storageService = null,
            IActionFactory actionFactory = null,
            IEnumerable<IAudioEventListener> audioListeners = null)
            :
                this(backgroundErrors, audioData, storageService, actionFactory, new AudioEventService(audioListeners), null)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ^IBackgroundAgentProxy:OnCancel implementation
        /// </summary>
        public void OnCancel(Action baseOnCancel)
        {
            // Any exception from the base cancel is swallowed, so cancellation never throws out of
            // the agent.
            try
            {
                baseOnCancel();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ^IBackgroundAgentProxy:OnError implementation
        /// Note that the error can be null
        /// </summary>
        public async void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal, Action<BackgroundAudioPlayer, AudioTrack, Exception, bool> baseOnError)
        {
            // This is async void, so nothing can await it; the empty catch stops an exception here
            // from escaping onto the caller's context.
            try
            {
                WriteTimestampedDebug("OnError called");
                // The handler runs before the error is reported, and if it throws, neither the
                // report nor the base OnError happens.
                await backgroundErrorHandler.HandleError(player, track, error, isFatal);

                backgroundErrors.ReportError(error);
                baseOnError(player, track, error, isFatal);
                LittleWatson.ReportBackgroundException(IsolatedStorageService.Instance, error, "OnError");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ^IBackgroundAgentProxy:OnPlayStateChanged implementation.
        /// </summary>
        public void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Action<BackgroundAudioPlayer, AudioTrack, PlayState> baseOnPlayStateChanged, Action notifyComplete)
        {
            WriteTimestampedDebug("OnPlayStateChanged called. PlayState: {0}".Template(playState));

            // Blocks until the async work finishes, so the callback does not return before
            // notifyComplete has run.
            OnPlayStateChangedAsync(player, track, playState, baseOnPlayStateChanged, notifyComplete).Wait();
        }

        /// <summary>
        /// ^IBackgroundAgentProxy.OnUserAction implementation.
        /// </summary>
        public void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param, Action<BackgroundAudioPlayer, AudioTrack, UserAction, object> baseOnUserAction, Action notifyComplete)
        {
            WriteTimestampedDebug("OnUserAction called. UserAction: {0}".Template(action));

            // Blocks in the same way as the play-state callback, for the same reason.
            OnUserActionAsync(player, track, action, param, baseOnUserAction, notifyComplete).Wait();
        }

        /// <summary>
        /// Shows a toast only when SleepTimerHelper.ShouldFire() returns true, and ignores a
        /// NullReferenceException from Show.
        /// </summary>
        void ProcessSleepTimerNotification()
        {
            if (SleepTimerHelper.ShouldFire())
            {
                var shellToast = new ShellToast { Title = SleepTimerHelper.SleepTimerToastTitle };
                try
                {
                    shellToast.Show();
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        /// <summary>
        /// async called version of OnPlayStateChanged
        /// </summary>
        private async Task OnPlayStateChangedAsync(BackgroundAudioPlayer player, AudioTrack track, PlayState playState, Action<BackgroundAudioPlayer, AudioTrack, PlayState> baseOnPlayStateChanged, Action notifyComplete)
        {
            await audioEventService.TriggerListeners(player, track, playState, Chronology.Pre);

            // A null action means the factory has no handler for this state, and then the base
            // implementation runs instead.
            IBackgroundAudioPlayStateAction action = actionFactory.GetPlayStateAction(audioData, playState);

            if (action != null)
            {
                try
                {
                    WriteTimestampedDebug("Playstate action '{0}' to be executed".Template(playState));

                    await action.Execute(player, track);

                    WriteTimestampedDebug(
                        "Playstate action '{0}' executed".Template(playState));
                }
                catch (Exception ex)
                {
                    // On failure the Post listeners are skipped, and notifyComplete is called
                    // inside HandleException, so it still runs exactly once.
                    HandleException(notifyComplete, ex, playState.ToString());
                    return;
                }
            }
            else
            {
                baseOnPlayStateChanged(player, track, playState);
            }

            await audioEventService.TriggerListeners(player, track, playState, Chronology.Post);
            // Don't tell the system audio player we've finished with playtstate changes until post event listeners are complete.
            // Otherwise we risk being shut down before those are complete
            notifyComplete();

            // The error reporter is closed only after notifyComplete, and only on Shutdown.
            if (playState == PlayState.Shutdown)
            {
                if (needToCloseErrorReporter)
                {
                    backgroundErrors.Close();
                }
            }
        }

        /// <summary>
        /// async called version of OnUserAction
        /// </summary>
        private async Task OnUserActionAsync(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param, Action<BackgroundAudioPlayer, AudioTrack, UserAction, object> baseOnUserAction, Action notifyComplete)
        {
            // Sync with Ixmezo model
            audioData.Refresh();

            // The last user action is saved before the listeners and the action run, so it is
            // stored even if they throw.
            audioData.ChangeState(audioState => audioState.LastUserAction = action);

            // We need to save the last user action performed before any behavior (specially Exceptions)
            await audioEventService.TriggerListeners(player, track, action, Chronology.Pre);

            IBackgroundAudioUserAction userAction = actionFactory.GetUserAction(audioData, action);

            if (userAction != null)
            {
                try
                {
                    WriteTimestampedDebug("User action '{0}' to be executed".Template(action));

                    await userAction.Execute(player, track, param);

                    // The interaction is recorded and the idle message cleared only after the
                    // action succeeds, never on the base fallback or on failure.
                    SessionHelper.RecordUserInteraction();

                    SessionHelper.ClearShowIdleMessage();

                    WriteTimestampedDebug(
                        "User action '{0}' executed".Template(action));
                }
                catch (Exception ex)
                {
                    HandleException(notifyComplete, ex, action.ToString());
                    return;
                }
            }
            else
            {
                WriteTimestampedDebug("No user action set");
                // For actions the factory does not map, the base implementation handles it, and
                // the Post listeners and notifyComplete still follow.
                baseOnUserAction(player, track, action, param);
            }

            // Don't tell the system audio player we've finished with playtstate changes until post event listeners are complete.
            // Otherwise we risk being shut down before those are complete
            await audioEventService.TriggerListeners(player, track, action, Chronology.Post);
            notifyComplete();
        }

        /// <summary>
        /// Clears ShouldPause, reports the exception and completes the callback; callers must
        /// return right after, so notifyComplete is not called twice.
        /// </summary>
        private void HandleException(Action notifyComplete, Exception ex, string handling)
        {
            SessionHelper.ShouldPause = false;
            backgroundErrors.ReportError(ex);
            LittleWatson.ReportBackgroundException(IsolatedStorageService.Instance, ex, handling);
            notifyComplete();
        }

        #endregion

        /// <summary>
        /// Has an empty body, so every debug message passed to it is dropped.
        /// </summary>
        private void WriteTimestampedDebug(string message)
        {
        }
    }
}
