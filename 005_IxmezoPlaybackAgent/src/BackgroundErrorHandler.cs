/*
 * Reacts to background audio errors by resetting tile images and clearing the lock screen, then
 * tries to recover playback for non-fatal errors only, using the shared AudioPlayerState. The
 * first error seen while the player can pause just records PreviousStateErrored, saves it and
 * pauses. A later error clears the current track, empties the playlist if the session asks for it,
 * and starts the next track from the playlist.
 */
using System;
 



using Microsoft.Phone.BackgroundAudio;
using System.Threading.Tasks;


using RalroZa.Extensions;
using RalroZa;
using RalroZa.Helpers;
using RalroZa.Exceptions;
using RalroZa.Models;
using Ixmezo.LockScreenAgent;
using Microsoft.AppStudio.Phone.Audio.BackgroundAgent;
using Microsoft.AppStudio.Phone;


namespace Ixmezo.PlaybackAgent
{
    public class BackgroundErrorHandler :IBackgroundErrorHandler
    {
        readonly private PlaylistHolder playlistHolder;
        readonly private CurrentStation currentStation;
        private readonly IIxmezoModel ixmezoModel;
        readonly private AudioPlayerState state;

        public BackgroundErrorHandler(PlaylistHolder playlistHolder, CurrentStation currentStation, IIxmezoModel ixmezoModel, AudioPlayerState state)
        {
            this.state = state;
            this.playlistHolder = playlistHolder;
            this.currentStation = currentStation;
            this.ixmezoModel = ixmezoModel;
        }

        /// <summary>
        /// Returns true only when a replacement track was set and PlayTrack was called, and fatal
        /// errors return false after the cleanup.
        /// </summary>
        public async Task<bool> HandleError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            bool result = false;
            Tiles.All.ResetTileImages();
            LockScreenHelper.ClearLockScreen();
            if (!isFatal)
            {


                bool pausedOnFirstError = false;


                try
                {
                    // The saved flag tells a first error from a repeat; if Pause throws,
                    // pausedOnFirstError is already true, so the method still returns early.
                    if (!state.PreviousStateErrored && player.CanPause)
                    {
                        var position = player.Position;
                        state.PreviousStateErrored = true;
                        state.SaveAudioPlayerState();
                        pausedOnFirstError = true;
                        player.Pause();
                    }
                }
                catch
                {
                }
                if (pausedOnFirstError)
                {
                    return result;
                }

                try
                {
                    // Failures while clearing the track or playlist are ignored so recovery still
                    // continues.
                    player.Track = null;
                    if (SessionHelper.ShouldClearPlaylist())
                    {
                        SessionHelper.ClearShouldClearPlaylist();
                        playlistHolder.Playlist.Clear();
                    }

                }
                catch
                {
     
                }

                try
                {
                    state.PreviousStateErrored = true;
                    // A replacement is fetched only when the player is not already playing.
                    if (player.PlayerState != PlayState.Playing)
                    {
                        var nextTrack = await playlistHolder.Playlist.GetNextTrack(currentStation, ixmezoModel,false);
                        player.Track = nextTrack;
                        player.PlayTrack();
                        result = true;
                    }
                }
                catch
                {
                    // Any failure fetching or starting the next track yields false and resets
                    // SessionHelper.ShouldPause.
                    result = false;
                    SessionHelper.ShouldPause = false;
                } 
            }
            return result;


        }
    }
}
