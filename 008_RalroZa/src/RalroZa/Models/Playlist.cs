/*
 * Keeps a time-stamped queue of background-audio tracks for one station, refills it from the
 * model's playlist call and hands tracks out one at a time. GetNextTrack takes the head of the
 * queue, sets its skip and pause controls, saves the shortened playlist and, for ads, fetches
 * their metadata, recursing past entries that fail. An empty queue, or one older than 50 minutes,
 * triggers Fill and one retry. Fill turns each returned track into an AudioTrack whose URL is
 * chosen by network type and quality setting, and each ad into an AudioTrack tagged with its ad
 * token. Auth-token and clock errors in Fill and PopulateAdMetadata lead to a sign-in and a
 * repeated call.
 */
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Net.NetworkInformation;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace RalroZa.Models
{
    public class Playlist
    {
        /// <summary>
        /// Age in minutes after which IsInDate turns false and GetNextTrack refills instead of
        /// playing queued tracks.
        /// </summary>
        private const int PlaylistExpiryMinutes = 50;

        /// <summary>
        /// Set when a playlist is created, cleared or filled, and compared against
        /// PlaylistExpiryMinutes by IsInDate.
        /// </summary>
        private DateTime timeStamp;
        private List<AudioTrack> audioTracks;


        public Playlist()
        {
            timeStamp = DateTime.Now;
            audioTracks = new List<AudioTrack>();
        }

        public Playlist(IEnumerable<AudioTrack> audioTracks) : this(DateTime.Now, audioTracks)
        {
        }

        /// <summary>
        /// The list itself is copied, so removals from the queue leave the caller's sequence alone,
        /// though the AudioTrack objects are shared.
        /// </summary>
        public Playlist(DateTime timeStamp, IEnumerable<AudioTrack> audioTracks)
        {
            this.timeStamp = timeStamp;
            this.audioTracks = new List<AudioTrack>(audioTracks);
        }


        public bool IsInDate { get { return !IsExpiredDate(timeStamp); } }

        public DateTime TimeStamp { get { return timeStamp; } }

        /// <summary>
        /// Returns the live list; Fill assigns a new list instance, so a reference held from before
        /// a refill no longer reflects the queue.
        /// </summary>
        public List<AudioTrack> AudioTracks { get { return audioTracks; } }

        /// <summary>
        /// True only when more than 50 minutes have passed: a stamp exactly 50 minutes old is still
        /// in date, one 50 minutes and one second old is not. Uses local time, as the stamps do.
        /// </summary>
        public static bool IsExpiredDate(DateTime date)
        {
            return DateTime.Now.Subtract(date) > TimeSpan.FromMinutes(PlaylistExpiryMinutes);
        }
        
        /// <summary>
        /// Wi-Fi overrides the user's chosen quality with High; on any other interface, or with
        /// none found, the saved setting stands.
        /// </summary>
        public static AudioQualitySetting CheckNetworkAndGetAudioQualitySetting()
        {
            NetworkInterfaceInfo startupWifi = CheckNetwork();

            AudioQualitySetting playbackQuality = SessionHelper.Settings.SelectedAudioQuality;

            if (startupWifi != null && startupWifi.InterfaceType == NetworkInterfaceType.Wireless80211)
            {
                playbackQuality = AudioQualitySetting.High;
            }
            return playbackQuality;
        }

        /// <summary>
        /// Resets the stamp so an emptied playlist counts as fresh, though GetNextTrack still
        /// refills because the count is zero.
        /// </summary>
        public void Clear()
        {
            audioTracks.Clear();
            timeStamp = DateTime.Now;
        }

        /// <summary>
        /// Returns null only when the queue is still empty or stale after one Fill; retried marks
        /// that second attempt. Recursive calls that skip a bad entry pass retried as false, so
        /// each time the queue runs dry one refill is allowed.
        /// </summary>
        public async Task<AudioTrack> GetNextTrack(CurrentStation currentStation, IIxmezoModel model, bool retried = false)
        {

            if (audioTracks.Count > 0 && IsInDate)
            {
                AudioTrack firstTrack = audioTracks[0];

                if (firstTrack != null)
                {
                    try
                    {
                        // Skip is offered only when the station allows it and the track isn't an
                        // ad; Pause is enabled in both cases.
                        bool canSkip = currentStation.CanSkipStation();
                        
                        firstTrack.BeginEdit();
                        firstTrack.PlayerControls = (canSkip && !TrackTagHelper.GetIsAd(firstTrack.Tag)) ?
                            EnabledPlayerControls.SkipNext | EnabledPlayerControls.Pause : 
                            EnabledPlayerControls.Pause;
                        firstTrack.EndEdit();
                    }
                    catch (COMException)
                    {
                        // Do nothing, track has already been cleaned up
                    }
                }

                // The head is removed and the playlist persisted before any ad lookup or title
                // check, so an entry that ends up skipped is also gone from storage.
                audioTracks.RemoveAt(0);
                SessionHelper.WritePlaylistToIsolatedStorage(currentStation.StationId, this);

                if (TrackTagHelper.GetIsAd(firstTrack.Tag))
                {
                    // A failed ad lookup drops the ad and moves on to the next entry.
                    if (await this.PopulateAdMetadata(firstTrack, model, currentStation))
                    {
                        return firstTrack;
                    }
                    else
                    {
                        return await GetNextTrack(currentStation, model);
                    }
                }
                else if (firstTrack.Title != null && !firstTrack.Title.Contains("INVALID AUDIO TOKEN") && !firstTrack.Title.Contains("INVALID HOST URL") && !firstTrack.Title.Contains("BAD AUDIO URL"))
                {
                    // Tracks with no title, or whose title carries one of the error markers, are
                    // skipped by recursing.
                    return firstTrack;
                }
                else
                {
                    return await GetNextTrack(currentStation, model);
                }
            }
            else
            {
                // Fill's result is ignored; the retry reads the queue again to see whether it
                // worked.
                await Fill(currentStation, model);
                if (!retried)
                {
                    return await GetNextTrack(currentStation, model, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// retriesRemaining counts down from 2, giving up to three fetch attempts; a successful
        /// sign-in starts a fresh count. Returns true only when a playlist was fetched and
        /// installed.
        /// </summary>
        public async Task<bool> Fill(CurrentStation station, IIxmezoModel model, int retriesRemaining = 2)
        {
            if (station.IsEmpty || retriesRemaining < 0) return false;

            bool requiresSignIn = false;

            try
            {
                IEnumerable<BaseTrackOrAd> tracks = await model.StationGetPlaylistAsync(station.StationId, SessionHelper.RunningInKidsCorner);
                // A null result is not treated as an error but still falls through to the delayed
                // retry below.
                if (tracks != null)
                {
                    List<AudioTrack> audioTracks = new List<AudioTrack>();

                    foreach (var track in tracks)
                    {
                        if (track.IsTrack())
                        {
                            Track fullTrack = track.AsTrack();
                            string trackAudioUrl = fullTrack.AudioUrl;

                            fullTrack.StationId = station.StationId;

                            if (fullTrack.AudioUrlMap != null)
                            {
                                var networkSettings = CheckNetworkAndGetAudioQualitySetting();

                                // Low and Medium take those variants; High, or any other setting
                                // when the default AudioUrl is empty, takes the High variant;
                                // otherwise the default AudioUrl is kept.
                                if (networkSettings == AudioQualitySetting.Low)
                                {
                                    trackAudioUrl = fullTrack.AudioUrlMap.Low.AudioUrl;
                                }
                                else if (networkSettings == AudioQualitySetting.Medium)
                                {
                                    trackAudioUrl = fullTrack.AudioUrlMap.Medium.AudioUrl;
                                }
                                else if (string.IsNullOrEmpty(trackAudioUrl) || networkSettings == AudioQualitySetting.High)
                                {
                                    trackAudioUrl = fullTrack.AudioUrlMap.High.AudioUrl;
                                }
                            }

                            // Tracks left with no URL are dropped rather than queued.
                            if (!string.IsNullOrEmpty(trackAudioUrl))
                            {
                                var audioTrack = new AudioTrack(new Uri(trackAudioUrl), fullTrack.SongName, fullTrack.ArtistName, fullTrack.AlbumName, !string.IsNullOrEmpty(fullTrack.AlbumArtUrl) ? new Uri(fullTrack.AlbumArtUrl) : null, fullTrack.SerializedForAudioPlayer(SessionHelper.CurrentStationName), EnabledPlayerControls.Pause);
                                audioTracks.Add(audioTrack);
                            }
                        }
                        else if (track.IsAd())
                        {
                            Ad fullAd = track.AsAd();

                            if (!string.IsNullOrEmpty(fullAd.AdToken))
                            {
                                // The ad token becomes the tag, which GetNextTrack passes to
                                // TrackTagHelper.GetIsAd and PopulateAdMetadata uses to fetch the
                                // ad's metadata.
                                AudioTrack audioTrack = new AudioTrack(new Uri("http://audio.example"), "Ad", "Ad", "Ixmezo", null, fullAd.AdToken, EnabledPlayerControls.Pause);
                                audioTracks.Add(audioTrack);
                            }
                        }
                    }
                    // The queue and stamp are replaced together only after the whole response is
                    // converted, so an exception partway through leaves the old queue in place.
                    this.timeStamp = DateTime.Now;
                    this.audioTracks = audioTracks;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ServerResponseException serverEx = ex as ServerResponseException;
                // Invalid-token and time-out-of-sync responses are answered with a sign-in rather
                // than counted as a failure, while attempts remain.
                bool silenceException = serverEx?.Response?.Code == ErrorCode.InvalidAuthToken || serverEx?.Response?.Code == ErrorCode.TimeOutOfSync;

                if (silenceException && retriesRemaining > 0)
                {
                    requiresSignIn = true;
                }
                else if (retriesRemaining == 0)
                {
                    // On the last attempt any error, auth or not, is recorded for the audio player
                    // and ends the fill; the server's code and message are used when present,
                    // otherwise 404 with the exception text.
                    if (serverEx?.Response != null)
                    {
                        SessionHelper.RecordAudioPlayerError(serverEx.Response.Code, serverEx.Response.Message);
                    }
                    else
                    {
                        SessionHelper.RecordAudioPlayerError(404, ex.Message);
                    }
                    return false;
                }
            }

            if (requiresSignIn)
            {
                try
                {
                    // The station session is saved whether or not sign-in succeeded; a failed
                    // sign-in falls through to the delayed retry.
                    bool success = await SessionHelper.SignInUserAsync(model);

                    SessionHelper.WriteStationSessionToIsolatedStorage(station.StationId, SessionHelper.CurrentStationName, SessionHelper.CurrentStationArtUrl, SessionHelper.RunningInKidsCorner ?? false);

                    if (success)
                    {
                        return await this.Fill(station, model);
                    }
                }
                catch (Exception ex)
                {
                    ServerResponseException serverEx = ex as ServerResponseException;

                    // Only an inactive-user response is recorded before the exception propagates
                    // to the caller.
                    if (serverEx?.Response != null && serverEx.Response.Code == ErrorCode.UserNotActive)
                    {
                        SessionHelper.RecordAudioPlayerError(serverEx.Response.Code, serverEx.Response.Message);
                    }

                    throw;
                }
            }

            if (retriesRemaining > 0)
            {
                // Integer division gives a 2-second wait before the second attempt (4/2) and 4
                // seconds before the third (4/1).
                await Task.Delay(TimeSpan.FromSeconds(4 / retriesRemaining));
                return await this.Fill(station, model, retriesRemaining - 1);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first qualifying interface in enumeration order, or null if none qualifies.
        /// </summary>
        private static NetworkInterfaceInfo CheckNetwork()
        {
            List<NetworkInterfaceInfo> connected = new List<NetworkInterfaceInfo>();
            using (NetworkInterfaceList interfaceList = new NetworkInterfaceList())
            {
                foreach (NetworkInterfaceInfo interfaceInfo in interfaceList)
                {
                    bool canAdd = interfaceInfo.InterfaceState == ConnectState.Connected;

                    switch (interfaceInfo.InterfaceType)
                    {
                        case NetworkInterfaceType.Ethernet:
                            // Ethernet counts only on the emulator, and this replaces the
                            // connected-state test for that type; the other listed types keep it.
                            canAdd = Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Emulator;
                            break;
                        case NetworkInterfaceType.Wireless80211:
                            break;
                        case NetworkInterfaceType.MobileBroadbandGsm:
                            break;
                        case NetworkInterfaceType.MobileBroadbandCdma:
                            break;
                    }
                    if (canAdd) connected.Add(interfaceInfo);
                }
            }

            return connected.FirstOrDefault();
        }

        /// <summary>
        /// Returns true only when the server returns metadata for the same token and the metadata
        /// says it can be used on a track; the track is then updated and its album art cached.
        /// </summary>
        private async Task<bool> PopulateAdMetadata(AudioTrack track, IIxmezoModel model, CurrentStation currentStation)
        {
            if (track != null && track.Tag != null)
            {
                bool requiresSignIn = false;
                try
                {
                    AdMetadata metadata = await model.GetAdMetadata(track.Tag);
                    bool success = metadata != null;

                    if (success)
                    {
                        // Ordinal comparison confirms the metadata belongs to this exact token.
                        success = string.CompareOrdinal(track.Tag, metadata.AdToken) == 0 && metadata.CanBeUsedOnTrack();

                        if (success)
                        {
                            track.SetTrackFromAd(metadata, currentStation);

                            if (track.AlbumArt != null)
                            {
                                await CachedImageHelper.CacheImageAsync(track.AlbumArt.OriginalString);
                            }
                        }
                    }
                    return success;
                }
                catch (Exception ex)
                {
                    ServerResponseException serverEx = ex as ServerResponseException;
                    bool silenceException = serverEx?.Response?.Code == ErrorCode.InvalidAuthToken || serverEx?.Response?.Code == ErrorCode.TimeOutOfSync;
                    // Auth-related failures trigger sign-in and a repeated lookup; other errors
                    // just report false.
                    if (silenceException)
                    {
                        requiresSignIn = true;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (requiresSignIn)
                {
                    bool success = await SessionHelper.SignInUserAsync(model);

                    if (success)
                    {
                        // Unlike Fill, the session is saved only after a successful sign-in.
                        SessionHelper.WriteStationSessionToIsolatedStorage(currentStation.StationId, SessionHelper.CurrentStationName, SessionHelper.CurrentStationArtUrl, SessionHelper.RunningInKidsCorner ?? false);

                        return await this.PopulateAdMetadata(track, model, currentStation);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
}
