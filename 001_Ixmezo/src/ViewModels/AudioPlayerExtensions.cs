namespace Ixmezo.ViewModels
{
    using System;
    using Microsoft.Phone.BackgroundAudio;

    public static class AudioPlayerExtensions
    {
        /// <summary>
        /// The player's track, or null when the player can't give it.
        /// </summary>
        public static AudioTrack SafeTryGetAudioTrack(this Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer player)
        {
            try
            {
                return player.Track;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
