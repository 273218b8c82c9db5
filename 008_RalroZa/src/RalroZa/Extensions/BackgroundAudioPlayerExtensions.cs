/*
 * Starts playback only when the player holds a track and the session helper says playback should
 * continue.
 */
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Helpers;

namespace RalroZa.Extensions
{
    public static class BackgroundAudioPlayerExtensions
    {
        public static void PlayTrack(this BackgroundAudioPlayer player)
        {
            if (player.Track != null && SessionHelper.ShouldContinuePlay())
            {
                player.Play();
            }
        }
    }
}
