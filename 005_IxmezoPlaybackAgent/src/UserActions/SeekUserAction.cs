/*
 * Represents the seek action, but performs no work on the player. InnerExecute returns an already
 * finished task, so a seek request leaves the track and position as they were. The constructor
 * takes the same station, playlist holder and model as the other user actions.
 */
#region
using System;
using System.Threading.Tasks;
using Microsoft.Phone.BackgroundAudio;
using RalroZa;
using RalroZa.Models;
#endregion

namespace Ixmezo.PlaybackAgent.UserActions
{
    public class SeekUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        public SeekUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.Seek; }
        }

        /// <summary>
        /// Callers can await the completed task with nothing happening.
        /// </summary>
        protected override Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            return this.GetCompletedTask();
        }
    }
}
