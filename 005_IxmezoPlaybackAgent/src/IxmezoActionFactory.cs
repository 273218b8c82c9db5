/*
 * Maps each background audio user action and play state to a newly built action object for the
 * agent, which runs it or, when null comes back, calls the base handler instead. The agent creates
 * one factory and hands in its station, playlist holder, model and player state, and the actions
 * that take arguments receive those same objects.
 */
using Microsoft.AppStudio.Phone.Audio.Data;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent.PlayStateActions;
using Microsoft.Phone.BackgroundAudio;
using RalroZa;
using RalroZa.Models;
using Ixmezo.PlaybackAgent.PlayStateActions;
using Ixmezo.PlaybackAgent.UserActions;

namespace Ixmezo.PlaybackAgent
{
    public class IxmezoActionFactory : IActionFactory
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder playlistHolder;
        private readonly IIxmezoModel model;
        private readonly AudioPlayerState state;

        /// <summary>
        /// Only stores the references; nothing is loaded or checked here, so null arguments reach
        /// the actions as they are.
        /// </summary>
        public IxmezoActionFactory(
            CurrentStation currentStation,
            PlaylistHolder playlistHolder,
            IIxmezoModel model,
            AudioPlayerState state)
        {
            this.state = state;
            this.currentStation = currentStation;
            this.model = model;
            this.playlistHolder = playlistHolder;
        }

        /// <summary>
        /// Virtual, so a subclass can supply other user actions. Each call builds a new action, so
        /// no action object is reused between events.
        /// </summary>
        public virtual IBackgroundAudioUserAction GetUserAction(IAudioData audioData, UserAction action)
        {
            switch (action)
            {
                // Play is the only user action that also receives the player state, which
                // PlayingAction shares below.
                case UserAction.Play:
                    return new PlayUserAction(currentStation, playlistHolder, model, state);
                case UserAction.Pause:
                    return new PauseUserAction(currentStation, playlistHolder, model);
                case UserAction.SkipNext:
                    return new SkipNextUserAction(currentStation, playlistHolder, model);
                case UserAction.SkipPrevious:
                    return new SkipPreviousUserAction(currentStation, playlistHolder, model);
                case UserAction.Stop:
                    return new StopUserAction(currentStation, playlistHolder, model);
                case UserAction.FastForward:
                    return new FastForwardUserAction(currentStation, playlistHolder, model);
                case UserAction.Rewind:
                    return new RewindUserAction(currentStation, playlistHolder, model);
                case UserAction.Seek:
                    return new SeekUserAction(currentStation, playlistHolder, model);
                // Any other UserAction value yields null, which makes the agent call
                // baseOnUserAction instead.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each call returns a new object; Paused, Shutdown, Stopped and both buffering states are
        /// built without the station, playlist or model.
        /// </summary>
        public IBackgroundAudioPlayStateAction GetPlayStateAction(IAudioData audioData, PlayState playState)
        {
            switch (playState)
            {
                case PlayState.Paused:
                    return new PausedAction();
                case PlayState.Playing:
                    return new PlayingAction(currentStation, playlistHolder, model, state);
                case PlayState.Shutdown:
                    return new ShutdownAction();
                case PlayState.Stopped:
                    return new StoppedAction();
                case PlayState.TrackEnded:
                    return new TrackEndedAction(currentStation, playlistHolder, model);
                case PlayState.TrackReady:
                    return new TrackReadyAction(currentStation, playlistHolder, model);
                case PlayState.BufferingStarted:
                    return new BufferingStartedAction();
                case PlayState.BufferingStopped:
                    return new BufferingStoppedAction();
                // Other PlayState values return null, so the agent falls back to
                // baseOnPlayStateChanged.
                default:
                    return null;
            }
        }
    }
}
