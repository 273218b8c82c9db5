/*
 * Represents the skip-to-previous action, but performs no work on the player. InnerExecute returns
 * an already finished task, so a skip-back request keeps the current track playing. The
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
    public class SkipPreviousUserAction : BaseUserAction
    {
        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;

        public SkipPreviousUserAction(CurrentStation currentStation,
            PlaylistHolder listHolder,
            IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        protected override UserAction ActionType
        {
            get { return UserAction.SkipPrevious; }
        }

        /// <summary>
        /// The completed task lets callers await this action without any work being done.
        /// </summary>
        protected override Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, Object param)
        {
            return this.GetCompletedTask();
        }
    }
}
