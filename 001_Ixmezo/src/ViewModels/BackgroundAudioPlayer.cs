namespace Ixmezo.ViewModels
{
    using System;
    using Microsoft.Phone.BackgroundAudio;
    using Ixmezo.PlaybackAgent;

    /// <summary>
    /// A background audio player that ignores exceptions around some of its commands.
    /// </summary>
    public class BackgroundAudioPlayer : IBackgroundAudioPlayer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundAudioPlayer"/> class.
        /// </summary>
        public BackgroundAudioPlayer()
        {
            // Binds to the platform singleton player and subscribes to its state changes.
            this.UpdateInternalPlayerReference();
        }

        /// <summary>
        /// The background audio player instance.
        /// </summary>
        private Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer instance;

        /// <summary>
        /// Gets the player state.
        /// </summary>
        /// <value>
        /// The player state.
        /// </value>
        public PlayState PlayerState
        {
            get
            {
                // Unknown is returned whenever the platform player throws while reading its state.
                var state = PlayState.Unknown;
                try
                {
                    state = this.instance.PlayerState;
                }
                catch
                {
                    // disk might be disposed when we get state
                }

                return state;
            }
        }

        /// <summary>
        /// Gets or sets the audio track.
        /// </summary>
        /// <value>
        /// The track.
        /// </value>
        public AudioTrack Track
        {
            get
            {
                AudioTrack track = null;
                try
                {
                    // If reading the track throws, the platform player is closed and null is
                    // returned.
                    track = this.instance.Track;
                }
                catch
                {
                    // close this down - we don't need it....
                    Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
                }

                return track;
            }

            set
            {
                // Unlike the getters, this setter does not catch; exceptions from the platform
                // player reach the caller.
                this.instance.Track = value;
            }
        }

        /// <summary>
        /// Gets or sets the play position.
        /// </summary>
        /// <value>
        /// The play position.
        /// </value>
        public TimeSpan Position
        {
            get
            {
                var position = TimeSpan.Zero;
                try
                {
                    // The position is only read when the state is known, a track is present and
                    // the previous state did not error; otherwise it is zero.
                    var state = AudioPlayerState.GetAudioPlayerState();
                    if (this.instance.PlayerState != PlayState.Unknown &&
                        this.instance.SafeTryGetAudioTrack() != null &&
                        !state.PreviousStateErrored)
                    {
                        position = this.instance.Position;
                    }
                }
                catch
                {
                    // On failure the track is cleared, if the player still allows it, and zero is
                    // returned.
                    try
                    {
                        this.instance.Track = null;
                    }
                    catch
                    {
                        // disposed or shut down
                    }
                }

                return position;
            }

            set
            {
                this.instance.Position = value;
            }
        }

        /// <summary>
        /// Occurs when [play state changed].
        /// </summary>
        public event EventHandler PlayStateChanged;

        /// <summary>
        /// Plays this instance.
        /// </summary>
        public void Play()
        {
            try
            {
                this.instance.Play();
            }
            catch
            {
                // close this down - we don't need it....
                Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
            }
        }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        public void Pause()
        {
            try
            {
                this.instance.Pause();
            }
            catch
            {
                // close this down - we don't need it....
                Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
            }
        }

        /// <summary>
        /// Skips to next track.
        /// </summary>
        public void SkipNext()
        {
            try
            {
                this.instance.SkipNext();
            }
            catch
            {
                // close this down - we don't need it....
                Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            try
            {
                this.instance.Close();
            }
            catch
            {
                // close this down - we don't need it....
                Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
            }
        }

        /// <summary>
        /// Updates the track tag.
        /// </summary>
        /// <param name="tag">The track tag.</param>
        /// <remarks>
        /// This is a convenience functionality that should be refactored down when
        /// additional data that needs saving happens.
        /// </remarks>
        public void UpdateTrackTag(string tag)
        {
            AudioTrack track = this.Track;
            if (track != null)
            {
                // AudioTrack properties can only be changed between BeginEdit and EndEdit.
                track.BeginEdit();
                track.Tag = tag;
                track.EndEdit();
            }
        }

        /// <summary>
        /// Updates the Backgroundaudioplayer (microsoft) reference.
        /// </summary>
        public void UpdateInternalPlayerReference()
        {
            try
            {
                if (this.instance != null)
                {
                    // The handler is removed from the old instance first, so rebinding never
                    // leaves two subscriptions.
                    this.instance.PlayStateChanged -= this.Instance_PlayStateChanged;
                }
            }
            catch (Exception)
            {
                // refs are disposed somewhere, or phone was shut down
            }

            // Fetches the platform singleton again; call this after the old instance has become
            // unusable.
            this.instance = Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance;
            if (this.instance != null)
            {
                this.instance.PlayStateChanged += this.Instance_PlayStateChanged;
            }
        }

        /// <summary>
        /// Handles the PlayStateChanged event of the Instance control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void Instance_PlayStateChanged(object sender, EventArgs e)
        {
            // Events are raised again with this wrapper as the sender, so listeners do not touch
            // the platform player directly.
            if (this.PlayStateChanged != null)
            {
                this.PlayStateChanged(this, e);
            }
        }
    }
}
