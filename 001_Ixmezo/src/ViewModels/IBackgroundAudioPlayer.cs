/*
 * Defines the background audio player a view model drives: play state, current track and position,
 * transport controls, track tag updates and a play-state change event.
 */
using System;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.BackgroundAudio;

namespace Ixmezo.ViewModels
{
    public interface IBackgroundAudioPlayer
    {
        event EventHandler PlayStateChanged;

        PlayState PlayerState { get; }

        AudioTrack Track { get; set; }

        TimeSpan Position { get; set; }

        void Play();

        void Pause();

        void Close();

        void SkipNext();

        void UpdateTrackTag(string tag);
        void UpdateInternalPlayerReference();
    }
}
