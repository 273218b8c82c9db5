/*
 * Represents the rewind action, but performs no work on the player. InnerExecute hands back an
 * already finished task, so a rewind request leaves the track and position unchanged. The
 * constructor takes the same station, playlist holder and model as the other user actions.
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
    public class RewindUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        public RewindUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.Rewind; }
        }

        /// <summary>
        /// The completed task lets callers await this action like any other.
        /// </summary>
        protected override Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            return this.GetCompletedTask();
        }
    }
}
