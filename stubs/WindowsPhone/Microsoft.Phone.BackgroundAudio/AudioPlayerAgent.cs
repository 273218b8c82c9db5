// Stand-in for the phone's Microsoft.Phone.BackgroundAudio.AudioPlayerAgent: the app's background audio
// agent, called back by the player (BackgroundAudioPlayer) and telling it when each call is done.
using System;
using System.Threading;

namespace Microsoft.Phone.BackgroundAudio
{
    public abstract class AudioPlayerAgent
    {
        private readonly ManualResetEventSlim completed = new ManualResetEventSlim();

        /// <summary>Whether the agent ended its last call with Abort.</summary>
        internal bool Aborted { get; private set; }

        /// <summary>Tells the player this call is done.</summary>
        protected void NotifyComplete()
        {
            this.completed.Set();
        }

        /// <summary>Tells the player this call is done and the agent cannot go on.</summary>
        protected void Abort()
        {
            this.Aborted = true;
            this.completed.Set();
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            if (isFatal)
            {
                this.Abort();
            }
            else
            {
                this.NotifyComplete();
            }
        }

        protected virtual void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            this.NotifyComplete();
        }

        protected virtual void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            this.NotifyComplete();
        }

        /// <summary>The player's way in: runs one callback and waits until the agent completes it, or
        /// cancels the agent when it has not within the time allowed.</summary>
        internal void Call(Action<AudioPlayerAgent> callback, TimeSpan allowed)
        {
            callback(this);
            if (!this.completed.Wait(allowed))
            {
                Console.Error.WriteLine("Audio agent did not complete in time: cancelled");
                this.OnCancel();
            }
        }

        internal void CallError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            this.OnError(player, track, error, isFatal);
        }

        internal void CallPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            this.OnPlayStateChanged(player, track, playState);
        }

        internal void CallUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            this.OnUserAction(player, track, action, param);
        }
    }
}
