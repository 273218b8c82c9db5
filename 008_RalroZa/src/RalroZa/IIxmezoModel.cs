/*
 * Declares the client's service operations: login, account creation, station lists and playlists,
 * track feedback, bookmarks, search, device association, explicit-content filtering, quick mix,
 * sharing and a licensing check. Every void method reports back through a callback whose first
 * argument is an Exception, with any result after it. Only the ad metadata and playlist operations
 * also have Task-returning forms.
 */
using RalroZa.Models;
using System;
using System.Threading.Tasks;

namespace RalroZa
{
    public interface IIxmezoModel
    {
        /// <summary>
        /// Callback and Task forms of the same ad lookup by advert token, so callers can use
        /// whichever style fits.
        /// </summary>
        void AdGetAdMetadata(string advertToken, Action<Exception, AdMetadata> callback);
        Task<AdMetadata> GetAdMetadata(string advertToken);

        void AuthUserLogin(string userName, string password, Action<Exception, UserLoginResponse> callback);

        void AuthDeviceLogin(string deviceId, Action<Exception, UserLoginResponse> callback);

        void UserCreateUser(string email, string password, string zipCode, int birthYear, string gender, bool emailOptIn, Action<Exception, UserCreateUserResponse> callback);

        /// <summary>
        /// The callback comes first so the sort arguments can be optional; by default stations sort
        /// by creation date descending, newest first.
        /// </summary>
        void UserGetStationList(Action<Exception, System.Collections.Generic.IEnumerable<Station>> callback, string sortField = "dateCreated", string sortOrder = "desc");

        void UserEmailPassword(string emailAddress, Action<Exception, UserEmailPasswordResponse> callback);

        void StationGetGenreStations(Action<Exception, System.Collections.Generic.IEnumerable<Category>> callback);

        void StationGetStation(string stationToken, Action<Exception, Station> callback);

        /// <summary>
        /// forceExplicitSetting is nullable, so callers may leave it unset; the result mixes tracks
        /// and ads through the BaseTrackOrAd base type.
        /// </summary>
        void StationGetPlaylist(string stationToken, bool? forceExplicitSetting, Action<Exception, System.Collections.Generic.IEnumerable<BaseTrackOrAd>> callback);
        Task<System.Collections.Generic.IEnumerable<BaseTrackOrAd>> StationGetPlaylistAsync(string stationToken, bool? forceExplicitSetting);

        /// <summary>
        /// Three ways to create a station follow: from a music token, from a track token plus its
        /// music type, or from an existing station token.
        /// </summary>
        void StationCreateStationUsingMusicToken(string musicToken, Action<Exception, Station> callback);

        void StationCreateStationUsingTrackToken(string trackToken, string musicType, Action<Exception, Station> callback);

        void StationCreateStationWithStationToken(string stationToken, Action<Exception, Station> callback);

        void StationAddFeedback(string trackToken, bool isPositive, Action<Exception> callback);

        void StationAddMusic(string stationToken, string musicToken, Action<Exception, StationAddMusicResponse> callback);

        // user.sleepSong
        void UserSleepSong(string trackToken, Action<Exception> callback);

        void TrackExplainTrack(string trackToken, Action<Exception, System.Collections.Generic.IEnumerable<FocusTrait>> callback);

        void BookmarkAddSongBookmark(string trackToken, Action<Exception> callback);

        void AssociateDevice(string deviceId, Action<Exception, BaseResponse> callback);

        void DisassociateDevice(string deviceId, Action<Exception, BaseResponse> callback);

        void MusicSearch(string searchTerm, Action<Exception, MusicSearchResponse, string> callback);

        /// <summary>
        /// Unlike the other calls, the base URI is passed in, and a second, parameterless callback
        /// covers the case where the lookup is suppressed instead of answered.
        /// </summary>
        void AutoComplete(string uriBase, string searchTerm, Action<Exception, string[]> callback, Action callbackWhenSuppressed);

        void DeleteStation(string stationToken, Action<Exception, BaseResponse> callback);
        
        /// <summary>
        /// The recent-station calls take the user id explicitly, unlike the station-list call
        /// above.
        /// </summary>
        void UserGetRecentStations(string userId, Action<Exception, System.Collections.Generic.IEnumerable<Station>> callback);

        void UserDeleteRecentStation(string userId, string stationToken, Action<Exception> callback);

        void UserAddRecentStation(string userId, Station station, Action<Exception> callback);

        void UserGetExplicitContentFilter(Action<Exception, UserGetExplicitContentFilterResponse> callback);

        void UserSetExplicitContentFilter(bool filter, Action<Exception, UserSetExplicitContentFilterResponse> callback);

        void UserSetQuickMix(System.Collections.ObjectModel.Collection<string> stationIds, Action<Exception, UserSetQuickMixResponse> callback);

        void StationShareStation(string stationId, string[] emails, string message, Action<Exception, StationShareStationResponse> callback);

        /// <summary>
        /// The licensing result is a nullable bool, so an implementation can return an answer that
        /// is neither yes nor no.
        /// </summary>
        void TestCheckLicensing(string clientIP, Action<Exception, bool?> callback);
    }
}
