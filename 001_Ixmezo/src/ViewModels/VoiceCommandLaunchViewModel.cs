/*
 * Carries out one spoken command after a voice launch: ProcessCommand reads the command name and
 * hands off to a handler. A handler either drives the background audio player, sends a search,
 * rating or station request through the model, or opens the search page. Asynchronous handlers
 * raise RunningOperationCount before a request and lower it in the callback, which mostly runs on
 * the UI dispatcher. An InvalidAuthToken or TimeOutOfSync response makes the handler sign the user
 * in and then repeat the same step. Every path ends by showing a message, navigating to
 * NowPlaying, MainPage or Search, or both.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Info;
using Ixmezo.Resources;
using Ixmezo.Speech;
using Ixmezo.Speech.Enumerations;
using Ixmezo.Speech.Extensions;
using Ixmezo.Views;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using System.Linq;

namespace Ixmezo.ViewModels
{
    public class VoiceCommandLaunchViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Player used to read the current track and its tag, to play, pause or skip, and to
        /// receive a rewritten tag after a rating.
        /// </summary>
        private readonly IBackgroundAudioPlayer backgroundAudioPlayer;
        /// <summary>
        /// The recognised command; its CommandName picks the handler and the loading text, and its
        /// Terms supply the search text.
        /// </summary>
        private readonly IxmezoVoiceCommand voiceCommand;

        #endregion

        #region Constructor

        public VoiceCommandLaunchViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, IBackgroundAudioPlayer backgroundAudioPlayer, IxmezoVoiceCommand voiceCommand)
            : base(uiOperations, session, model)
        {
            // Both extra services are required; a null argument throws before any state is stored.
            if (backgroundAudioPlayer == null)
                throw new ArgumentNullException("backgroundAudioPlayer");
            if (voiceCommand == null)
                throw new ArgumentNullException("voiceCommand");

            this.backgroundAudioPlayer = backgroundAudioPlayer;
            this.voiceCommand = voiceCommand;
        }

        #endregion

        /// <summary>
        /// Text shown while the command runs; it is computed from the command name on each read,
        /// not cached.
        /// </summary>
        public string LoadingText
        {
            get { return GetLoadingText(); }
        }

        /// <summary>
        /// Entry point after construction; exactly one handler runs per call. A command name
        /// outside the nine handled ones throws NotImplementedException, whereas LoadingText falls
        /// back to a generic string for the same case.
        /// </summary>
        public void ProcessCommand()
        {
            if (voiceCommand.CommandName == IxmezoCommandName.FindStation)
                HandleFindStationCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.Search)
                HandleSearchCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.LikeTrack)
                HandleTrackOpinionCommand(true);
            else if (voiceCommand.CommandName == IxmezoCommandName.DislikeTrack)
                HandleTrackOpinionCommand(false);
            else if (voiceCommand.CommandName == IxmezoCommandName.PlayTrack)
                HandlePlayTrackCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.PauseTrack)
                HandlePauseTrackCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.SkipTrack)
                HandleSkipTrackCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.Shuffle)
                HandleShuffleCommand();
            else if (voiceCommand.CommandName == IxmezoCommandName.CreateStation)
                HandleCreateStationCommand();
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the same path as FindStation: it title-cases the spoken terms and searches, so the
        /// outcome is decided in FindStationSearchCallback.
        /// </summary>
        private void HandleCreateStationCommand()
        {
            // Lowered at the start of FindStationSearchCallback.
            RunningOperationCount++;
            var searchTerms = voiceCommand.Terms.ToTitleCase();
            Model.MusicSearch(searchTerms, FindStationSearchCallback);
        }

        /// <summary>
        /// Maps each handled command to its feedback resource in the same order as ProcessCommand;
        /// any other name gets TrackInformation_Loading.
        /// </summary>
        private string GetLoadingText()
        {
            if (voiceCommand.CommandName == IxmezoCommandName.FindStation)
                return AppResources.IxmezoFindStationFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.Search)
                return AppResources.IxmezoSearchFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.LikeTrack)
                return AppResources.IxmezoLikeTrackFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.DislikeTrack)
                return AppResources.IxmezoDislikeTrackFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.PlayTrack)
                return AppResources.IxmezoPlayTrackFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.PauseTrack)
                return AppResources.IxmezoPauseTrackFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.SkipTrack)
                return AppResources.IxmezoSkipTrackFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.Shuffle)
                return AppResources.IxmezoShuffleFeedback;
            if (voiceCommand.CommandName == IxmezoCommandName.CreateStation)
                return AppResources.IxmezoCreateStationFeedback;

            return AppResources.TrackInformation_Loading;
        }

        /// <summary>
        /// Plays the user's quick mix station, but only when the list holds a quick mix and more
        /// than one ordinary station. With [QuickMix, A, B], the two non-quick-mix stations pass
        /// the &gt; 1 test and NowPlaying opens with a cleared back stack. With [QuickMix, A], or
        /// with no quick mix, the error message shows and MainPage opens.
        /// </summary>
        private void HandleShuffleCommand()
        {
            RunningOperationCount++;
            // The callback gets either a station list or an exception; the list is requested
            // sorted by creation date, newest first.
            Model.UserGetStationList((ex, resp) =>
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        // Balances the increment made before the request, on every
                                        // outcome.
                                        RunningOperationCount--;
                                        if (resp != null)
                                        {
                                            var quickMix = resp.Where(s => s.IsQuickMix).FirstOrDefault();
                                            if (quickMix != null)
                                            {
                                                if (resp.Where(s => !s.IsQuickMix).Count() > 1)
                                                {
                                                    // the user has multiple stations, so indicate what's happening, and play the
                                                    // quick mix
                                                    NowNavigateTo(NowPlaying.Path(stationToken: quickMix.Id, stationName: quickMix.Name, stationArtUri: quickMix.ArtUrl, clearBackStack: true));
                                                    return;
                                                }
                                            }

                                            // the user does not have multiple stations, so indicate we can't shuffle
                                            UiOperations.ShowMessage(AppResources.NowPlaying_ShuffleStationError);
                                            NowNavigateTo(MainPage.Path());
                                        }
                                        else
                                        {
                                            // A null list with an expired token or clock drift
                                            // triggers sign-in and a full restart of this handler,
                                            // which requests the list again. Any other failure
                                            // shows the shuffle failure message.
                                            if (ex is ServerResponseException)
                                            {
                                                if ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                                                {
                                                    // Held for the sign-in and lowered in its callback
                                                    // before the restarted handler raises it again for
                                                    // the new request.
                                                    RunningOperationCount++;
                                                    // The retry does not look at success; it runs once
                                                    // sign-in reports back.
                                                    Action<bool> login = success =>
                                                                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                        {
                                                                            RunningOperationCount--;
                                                                            HandleShuffleCommand();
                                                                        });
                                               
                                                    SignInUser(login);
                                                    return;
                                                }
                                            }

                                            UiOperations.ShowMessage(AppResources.IxmezoShuffleCommandFailMessage);
                                            NowNavigateTo(MainPage.Path());
                                        }
                                    }), sortField:"dateCreated", sortOrder:"desc");
        }
        
        /// <summary>
        /// Resumes the current track. When the tag is present, it carries the station token used to
        /// reopen NowPlaying; a track without a tag still plays but lands on MainPage. With no
        /// track at all, nothing plays and a message explains why.
        /// </summary>
        private void HandlePlayTrackCommand()
        {
            var track = backgroundAudioPlayer.Track;
            if (track != null)
            {
                backgroundAudioPlayer.Play();
                if (!string.IsNullOrWhiteSpace(track.Tag))
                    NowNavigateTo(NowPlaying.Path(TrackTagHelper.GetStationToken(track.Tag), "", "", true));
                else
                    NowNavigateTo(MainPage.Path());
            }
            else
            {
                UiOperations.ShowMessage(AppResources.IxmezoTrackCommandNoIxmezoTrackMessage);
                NowNavigateTo(MainPage.Path());
            }
        }

        /// <summary>
        /// Same shape as HandlePlayTrackCommand, pausing instead of playing.
        /// </summary>
        private void HandlePauseTrackCommand()
        {
            var track = backgroundAudioPlayer.Track;
            if (track != null)
            {
                backgroundAudioPlayer.Pause();
                if (!string.IsNullOrWhiteSpace(track.Tag))
                    NowNavigateTo(NowPlaying.Path(TrackTagHelper.GetStationToken(track.Tag), "", "", true));
                else
                    NowNavigateTo(MainPage.Path());
            }
            else
            {
                UiOperations.ShowMessage(AppResources.IxmezoTrackCommandNoIxmezoTrackMessage);
                NowNavigateTo(MainPage.Path());
            }
        }

        /// <summary>
        /// Same shape as HandlePlayTrackCommand, skipping to the next track instead of playing.
        /// </summary>
        private void HandleSkipTrackCommand()
        {
            var track = backgroundAudioPlayer.Track;
            if (track != null)
            {
                backgroundAudioPlayer.SkipNext();
                if (!string.IsNullOrWhiteSpace(track.Tag))
                    NowNavigateTo(NowPlaying.Path(TrackTagHelper.GetStationToken(track.Tag), "", "", true));
                else
                    NowNavigateTo(MainPage.Path());
            }
            else
            {
                UiOperations.ShowMessage(AppResources.IxmezoTrackCommandNoIxmezoTrackMessage);
                NowNavigateTo(MainPage.Path());
            }
        }

        /// <summary>
        /// Opens the search page at once with the raw spoken terms; there is no model call, so the
        /// counter is untouched.
        /// </summary>
        private void HandleSearchCommand()
        {
            NowNavigateTo(Search.Path(voiceCommand.Terms, false, true, false));
        }

        /// <summary>
        /// The terms are title-cased before the search. That cased string is what
        /// GetMatchingStation compares with ==, an exact case-sensitive match against artist names.
        /// </summary>
        private void HandleFindStationCommand()
        {
            RunningOperationCount++;
            var searchTerms = voiceCommand.Terms.ToTitleCase();
            Model.MusicSearch(searchTerms, FindStationSearchCallback);
        }

        /// <summary>
        /// Likes or dislikes the playing track. Rating needs a tag, since the track id and station
        /// token are parsed from it. Without a track or a tag, only a message shows, queued on the
        /// dispatcher, and MainPage opens.
        /// </summary>
        private void HandleTrackOpinionCommand(bool isPositive)
        {
            var currentTrack = backgroundAudioPlayer.Track;
            if (currentTrack != null)
            {
                if (!string.IsNullOrWhiteSpace(currentTrack.Tag))
                    AddFeedback(isPositive, currentTrack);
                else
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        UiOperations.ShowMessage(AppResources.IxmezoOpinionCommandNoTrackTagMessage);
                        NowNavigateTo(MainPage.Path());
                    });
            }
            else
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    UiOperations.ShowMessage(AppResources.IxmezoTrackCommandNoIxmezoTrackMessage);
                    NowNavigateTo(MainPage.Path());
                });
        }

        /// <summary>
        /// Sends the rating; on success it writes the rating into the track tag, stores the track,
        /// applies a dislike skip where allowed and opens NowPlaying. On an auth or clock error it
        /// signs in and calls itself again with the same track and rating.
        /// </summary>
        private void AddFeedback(bool isPositive, AudioTrack currentTrack)
        {
            RunningOperationCount++;
            // Both ids are parsed from the tag before the request; the callback uses them for
            // storage, the skip check and navigation.
            string trackId = TrackTagHelper.GetTrackId(currentTrack.Tag);
            string stationId = TrackTagHelper.GetStationToken(currentTrack.Tag);
            Model.StationAddFeedback(
                trackId,
                isPositive,
                ex =>
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    RunningOperationCount--;
                    if (ex == null)
                    {
                        // The tag is a '|'-separated list, and only a tag with at least 11 fields
                        // is rewritten.
                        var parts = currentTrack.Tag.Split("|".ToCharArray());
                        if (parts.Length > 10)
                        {
                            // Rebuilds the first 11 fields with field 2 replaced by 1 for a like
                            // or -1 for a dislike; fields past index 10 are not carried over. For
                            // example, a|b|0|d|e|f|g|h|i|j|k when disliked becomes
                            // a|b|-1|d|e|f|g|h|i|j|k.
                            var data = String.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}", parts[0],parts[1],isPositive ? 1:-1,parts[3],parts[4],parts[5],parts[6],parts[7],parts[8],parts[9],parts[10]);
                            // The player may have moved on during the request, so its tag is
                            // replaced only when it still holds the rated track.
                            if (AudioTrackExtensions.IsTrackMatch(backgroundAudioPlayer.Track, currentTrack))
                                backgroundAudioPlayer.UpdateTrackTag(data);

                            // needed to save track tag
                            currentTrack.BeginEdit();
                            currentTrack.Tag = data;
                            currentTrack.EndEdit();
                            // Persisted whether or not the player still held the track.
                            SessionHelper.UpdatePreviousTrackInIsolatedStorage(stationId, currentTrack);
                        }

                        // Only a dislike, and only when the session allows a skip for this
                        // station, clears the playlist and skips; a like never skips.
                        if (!isPositive && Session.CanUserSkip(stationId))
                        {
                            if (!isPositive)
                                Session.SetShouldClearPlaylist();

                            // Skips only while playing or paused; in any other state only the
                            // clear-playlist flag is set.
                            if (backgroundAudioPlayer.PlayerState == PlayState.Playing || backgroundAudioPlayer.PlayerState == PlayState.Paused)
                                // skip to the next track
                                backgroundAudioPlayer.SkipNext();
                        }

                        NowNavigateTo(NowPlaying.Path(stationId, "", "", true));
                    }
                    else
                    {
                        // Same retry rule as the shuffle handler: sign in, then rerun AddFeedback
                        // with the same arguments, which parses the tag again and resends the
                        // rating.
                        if (ex is ServerResponseException)
                        {
                            if ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                            {
                                RunningOperationCount++;
                                Action<bool> login = success =>
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                RunningOperationCount--;

                                                AddFeedback(isPositive, currentTrack);
                                            });
                                
                                SignInUser(login);
                                return;
                            }
                        }

                        // Any other failure still opens NowPlaying for the station taken from the
                        // tag.
                        UiOperations.ShowMessage(AppResources.IxmezoOpinionCommandFailMessage);
                        NowNavigateTo(NowPlaying.Path(stationId, "", "", true));
                    }
                }));

        }

        /// <summary>
        /// Handles the result of a station search. Success needs no exception, a status of "ok" and
        /// a non-null result. The displayed results are then searched for an exact artist match,
        /// which starts a station; without a match, the search page opens for the searched term.
        /// </summary>
        private void FindStationSearchCallback(Exception exception, MusicSearchResponse response, string searchTerm)
        {
            // Balances the increment made by whichever method started the search, including the
            // retry below.
            RunningOperationCount--;
            if (exception == null && response.Status == "ok" && response.Result != null)
            {
                var sortedResults = response.Result.ToDisplayedSearchResults();
                var artistResult = GetMatchingStation(searchTerm, sortedResults);

                if (artistResult != null)
                    PlayMatchedStation(artistResult);
                else
                    NowNavigateTo(Search.Path(searchTerm, true, true, true));
            }
            else
            {
                // After an auth or clock error, the same title-cased term is searched again once
                // sign-in reports back.
                if (exception is ServerResponseException)
                {
                    if ((exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                    {
                        RunningOperationCount++;
                        Action<bool> login = success =>
                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        RunningOperationCount--;

                                        // The retry searches the already title-cased term, so it
                                        // matches the same way as the first attempt. It is counted
                                        // as the first search was.
                                        RunningOperationCount++;
                                        App.Model.MusicSearch(searchTerm, FindStationSearchCallback);
                                    });
                        
                        SignInUser(login);
                        return;
                    }
                }

                // Uses voiceCommand.Terms, the untransformed spoken text, unlike the no-match case
                // above, which passes searchTerm.
                NowNavigateTo(Search.Path(voiceCommand.Terms, true, true, false));
            }
        }

        /// <summary>
        /// Returns the first result whose Type is "Artist" and whose Name equals the term exactly,
        /// in the order ToDisplayedSearchResults produced. A null or empty list, or no such result,
        /// gives null.
        /// </summary>
        private SearchResult GetMatchingStation(String searchTerm, IList<SearchResult> sortedResults)
        {
            SearchResult retval = null;

            if (sortedResults != null && sortedResults.Count > 0)
                retval = sortedResults.Where(s => s.Type == "Artist" && s.Name == searchTerm).FirstOrDefault();

            return retval;
        }

        /// <summary>
        /// Creates a station from the matched result's music token and opens it in NowPlaying with
        /// a cleared back stack. On an auth or clock error it signs in and calls itself again with
        /// the same result; other failures open the search page with the spoken terms.
        /// </summary>
        private void PlayMatchedStation(SearchResult result)
        {
            this.RunningOperationCount++;
            this.Model.StationCreateStationUsingMusicToken(
                result.MusicToken,
                (ex, station) =>
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.RunningOperationCount--;
                    if (ex == null && station != null)
                    {
                        // When the stations view model exists, it is told to load with the new
                        // station token before navigating.
                        if (App.AllStationsVm != null)
                        {
                            App.AllStationsVm.Load(station.StationToken);
                        }
                        // Navigates through UiOperations.NavigateTo directly, passing the station
                        // name and art from the response.
                        this.UiOperations.NavigateTo(NowPlaying.Path(stationToken: station.StationToken, stationName: station.Name, stationArtUri: station.ArtUrl, clearBackStack: true));
                    }
                    else
                    {
                        if (ex is ServerResponseException)
                        {
                            if ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)
                            {
                                this.RunningOperationCount++;
                                Action<Boolean> login = success =>
                                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                            {
                                                RunningOperationCount--;
                                                this.PlayMatchedStation(result);
                                            });
                                
                                this.SignInUser(login);
                                return;
                            }
                        }

                        this.NowNavigateTo(Search.Path(voiceCommand.Terms, true, true, false));
                    }
                }));
        }
    }
}
