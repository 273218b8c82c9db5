/*
 * Handles a fast-forward user action. The base Execute first records FastForward as the last user
 * action. InnerExecute then only returns a completed task, without touching the player, the track
 * or the stored station, playlist holder and model.
 */
using System.Threading.Tasks;

using Microsoft.Phone.BackgroundAudio;

using Ixmezo.Analytics;

using RalroZa;
using RalroZa.Models;
using RalroZa.SleepFunction;

namespace Ixmezo.PlaybackAgent.UserActions
{
    public class FastForwardUserAction : BaseUserAction
    {
        #region Fields (1)

        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;
        #endregion Fields

        #region Constructors (1)

        public FastForwardUserAction(CurrentStation currentStation, PlaylistHolder listHolder, IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        #endregion Constructors

        #region Properties (1)

        protected override UserAction ActionType
        {
            // BaseUserAction.Execute stores this value in LastUserAction before calling
            // InnerExecute.
            get { return UserAction.FastForward; }
        }

        #endregion Properties

        #region Methods (1)

        // Protected Methods (1) 

        protected override Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, object param)
        {
            // Awaiting Execute therefore finishes at once with no further work.
            return this.GetCompletedTask();
        }

        #endregion Methods
    }
}
