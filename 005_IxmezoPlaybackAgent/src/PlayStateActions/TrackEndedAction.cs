/*
 * Starts the next track when one ends, using the station this action was built with. It compares
 * that station with the one loaded as now playing. On a mismatch it empties the playlist and plays
 * on, leaving tiles and lock screen as they are. Otherwise it resets tiles and lock screen,
 * honours a pending clear request from the session, and plays the next track. In both cases a
 * tracking call follows.
 */
using System;
using Microsoft.Phone.BackgroundAudio;
using RalroZa;
using RalroZa.Extensions;
using RalroZa.Models;
using RalroZa.Helpers;
using Ixmezo.Analytics;
using Ixmezo.Tiles;
using Ixmezo.LockScreenAgent;

namespace Ixmezo.PlaybackAgent.PlayStateActions
{
    public class TrackEndedAction : BaseStateAction
    {
        #region Fields (1)

        private readonly CurrentStation currentStation;
        private readonly PlaylistHolder listHolder;
        private readonly IIxmezoModel model;
        #endregion Fields

        #region Constructors (1)

        public TrackEndedAction(CurrentStation currentStation, PlaylistHolder listHolder, IIxmezoModel model)
        {
            this.model = model;
            this.currentStation = currentStation;
            this.listHolder = listHolder;
        }

        #endregion Constructors

        #region Methods (1)

        // Public Methods (1) 

        public override async System.Threading.Tasks.Task Execute(BackgroundAudioPlayer player, AudioTrack track)
        {
            // Set before either branch, so ShouldPause is true after every track end.
            SessionHelper.ShouldPause = true;
            CurrentStation nowPlayingStation = CurrentStation.LoadNowPlayingStation();
            // When the saved now-playing station differs from the held station, the held station
            // wins and its playlist is rebuilt from empty.
            if (!this.currentStation.Matches(nowPlayingStation))
            {
                this.listHolder.Playlist.Clear();
                AudioTrack nextTrack = await this.listHolder.Playlist.GetNextTrack(this.currentStation, this.model, false);
                player.Track = nextTrack;
                player.PlayTrack();
            }
            else
            {
                All.ResetTileImages();
                LockScreenHelper.ClearLockScreen();
                bool clear = SessionHelper.ShouldClearPlaylist();
                if (clear || !this.currentStation.Matches(nowPlayingStation))
                {
                    // The session flag is reset before clearing, so one clear request empties the
                    // playlist once rather than on every later track end.
                    SessionHelper.ClearShouldClearPlaylist();
                    player.Track = null;
                    this.listHolder.Playlist.Clear();
                }
                // With no current track, GetNextTrack is always handed an empty playlist, whether
                // or not a clear was requested.
                if (player.Track == null)
                {
                    this.listHolder.Playlist.Clear();
                }
                var nextTrack = await this.listHolder.Playlist.GetNextTrack(this.currentStation, this.model, false);
                player.Track = nextTrack;
                player.PlayTrack();
            }
            // Runs after both branches, once the new track has been started.
            await TrackingHelper.TrackBurstOpportunity();
        }

        #endregion Methods
    }
}
