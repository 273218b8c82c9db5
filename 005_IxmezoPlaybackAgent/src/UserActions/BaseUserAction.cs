/*
 * Base for user-action handlers. Execute records the subclass's action type in a static property
 * shared by all instances, then delegates to the subclass's InnerExecute.
 */
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent;
using Microsoft.Phone.BackgroundAudio;
using System.Threading.Tasks;

namespace Ixmezo.PlaybackAgent.UserActions
{
    public abstract class BaseUserAction : BaseAction, IBackgroundAudioUserAction
    {
        #region Properties (2)

        protected abstract UserAction ActionType { get; }

        public static UserAction LastUserAction
        {
            get;
            protected set;
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (1) 

        public Task Execute(BackgroundAudioPlayer player, AudioTrack track, object param)
        {
            // Recorded before InnerExecute starts, so LastUserAction changes even when the inner
            // work later fails.
            BaseUserAction.LastUserAction = this.ActionType;
            return InnerExecute(player, track, param);
        }

        // Protected Methods (1) 

        protected abstract Task InnerExecute(BackgroundAudioPlayer player, AudioTrack track, object param);       

        #endregion Methods
    }
}
