/*
 * Implements IIxmezoModel by turning each request into a work item. Most methods package their
 * arguments, sometimes into a request object, build the matching queue item with the caller's
 * callback and call Enqueue, returning nothing of their own. The callback is handed to the queue
 * item, so results and errors reach the caller through it rather than through a return value.
 * GetAdMetadata and StationGetPlaylistAsync instead create a call object, await its Run directly
 * and return the mapped result as a Task. No state is kept between calls; each method builds fresh
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalroZa.AsyncCalls;
using RalroZa.Models;
using RalroZa.WorkerQueue;
using RalroZa.WorkerQueue.WorkerQueueItems;

namespace RalroZa
{
    public class RealIxmezoModel : IIxmezoModel
    {
        /// <summary>
        /// Queued counterpart of GetAdMetadata below: the token and callback go to the queue item
        /// unchanged, and this method returns once Enqueue returns.
        /// </summary>
        public void AdGetAdMetadata(string advertToken, Action<Exception, AdMetadata> callback)
        {
            var worker = new AdGetAdMetadataQueueItem(advertToken, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// Awaits the call directly instead of queuing it. Any exception thrown while running the
        /// call or converting its result is caught and discarded, so the method yields null for a
        /// thrown exception, a null response or a response with a null Result, and callers cannot
        /// tell these apart.
        /// </summary>
        public async Task<AdMetadata> GetAdMetadata(string advertToken)
        {
            AdMetadata result = null;
            try
            {
                var call = new AdGetAdMetadataCall(advertToken);
                AdGetAdMetadataResponse response = await call.Run();
                if (response != null && response.Result != null)
                {
                    // AsAdMetadata converts the response's Result into the AdMetadata model
                    // returned to the caller.
                    result = response.Result.AsAdMetadata();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Both login methods send a UserLoginRequest through the same UserLoginQueueItem and
        /// differ only in the literal passed to the request constructor and in which credential
        /// properties are set; here Username and Password are filled and DeviceId is left unset.
        /// </summary>
        public void AuthUserLogin(string userName, string password, Action<Exception, UserLoginResponse> callback)
        {
            var request = new UserLoginRequest("user") { Username = userName, Password = password };
            var worker = new UserLoginQueueItem(request, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// Device login sets only DeviceId, leaving Username and Password unset, and passes the
        /// literal "deviceId" to the request constructor.
        /// </summary>
        public void AuthDeviceLogin(string deviceId, Action<Exception, UserLoginResponse> callback)
        {
            var request = new UserLoginRequest("deviceId") { DeviceId = deviceId };
            var worker = new UserLoginQueueItem(request, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// The email argument is stored as the request's Username; the remaining arguments map one
        /// to one onto request properties before the request is queued.
        /// </summary>
        public void UserCreateUser(string email, string password, string zipCode, int birthYear, string gender, bool emailOptIn, Action<Exception, UserCreateUserResponse> callback)
        {
            var request = new UserCreateUserRequest
            {
                Username = email,
                Password = password,
                ZipCode = zipCode,
                BirthYear = birthYear,
                Gender = gender,
                EmailOptIn = emailOptIn
            };
            var worker = new UserCreateUserQueueItem(request, callback);
            worker.Enqueue();
        }

        public void StationGetStation(string stationToken, Action<Exception, Station> callback)
        {
            var worker = new StationGetStationQueueItem(stationToken, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// With the defaults the list is requested with sort field "dateCreated" and order "desc";
        /// both strings are passed to the queue item as given, without checking.
        /// </summary>
        public void UserGetStationList(Action<Exception, IEnumerable<Station>> callback, string sortField = "dateCreated", string sortOrder = "desc")
        {
            var worker = new UserGetStationListQueueItem(callback, sortField, sortOrder);
            worker.Enqueue();
        }

        public void UserEmailPassword(string emailAddress, Action<Exception, UserEmailPasswordResponse> callback)
        {
            var worker = new UserEmailPasswordQueueItem(emailAddress, callback);
            worker.Enqueue();
        }

        public void StationGetGenreStations(Action<Exception, IEnumerable<Category>> callback)
        {
            var worker = new StationGetGenreStationsQueueItem(callback);
            worker.Enqueue();
        }

        /// <summary>
        /// forceExplicitSetting is nullable, and null is passed through to the queue item as is,
        /// alongside true and false.
        /// </summary>
        public void StationGetPlaylist(string stationToken, bool? forceExplicitSetting, Action<Exception, IEnumerable<BaseTrackOrAd>> callback)
        {
            var worker = new StationGetPlaylistQueueItem(stationToken, forceExplicitSetting, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// Unlike GetAdMetadata, this awaits the call without a try block, so exceptions from Run
        /// propagate to the awaiting caller. A null response or null Result yields null rather than
        /// an empty sequence.
        /// </summary>
        public async Task<IEnumerable<BaseTrackOrAd>> StationGetPlaylistAsync(string stationToken, bool? forceExplicitSetting)
        {
            IEnumerable<BaseTrackOrAd> tracksOrAds = null;
            var call = new GetStationPlaylistCall(stationToken, forceExplicitSetting);
            StationGetPlaylistResponse response = await call.Run();
            if (response != null && response.Result != null)
            {
                tracksOrAds = response.Result.Tracks;
            }
            return tracksOrAds;
        }

        /// <summary>
        /// The three station-creation methods share StationCreateStationQueueItem and differ only
        /// in which factory method builds it: from a music token, from a track token plus music
        /// type, or from an existing station token.
        /// </summary>
        public void StationCreateStationUsingMusicToken(string musicToken, Action<Exception, Station> callback)
        {
            var worker = StationCreateStationQueueItem.CreateUsingMusicToken(musicToken, callback);
            worker.Enqueue();
        }

        public void StationCreateStationUsingTrackToken(string trackToken, string musicType, Action<Exception, Station> callback)
        {
            var worker = StationCreateStationQueueItem.CreateUsingTrackToken(trackToken, musicType, callback);
            worker.Enqueue();
        }

        public void StationCreateStationWithStationToken(string stationToken, Action<Exception, Station> callback)
        {
            var worker = StationCreateStationQueueItem.CreateUsingStationToken(stationToken, callback);
            worker.Enqueue();
        }

        public void StationAddFeedback(string trackToken, bool isPositive, Action<Exception> callback)
        {
            var worker = new StationAddFeedbackQueueItem(trackToken, isPositive, callback);
            worker.Enqueue();
        }

        public void StationAddMusic(string stationToken, string musicToken, Action<Exception, StationAddMusicResponse> callback)
        {
            var worker = new StationAddMusicQueueItem(stationToken, musicToken, callback);
            worker.Enqueue();
        }

        public void UserSleepSong(string trackToken, Action<Exception> callback)
        {
            var worker = new UserSleepSongQueueItem(trackToken, callback);
            worker.Enqueue();
        }

        public void TrackExplainTrack(string trackToken, Action<Exception, IEnumerable<FocusTrait>> callback)
        {
            var worker = new TrackExplainTrackQueueItem(trackToken, callback);
            worker.Enqueue();
        }

        public void BookmarkAddSongBookmark(string trackToken, Action<Exception> callback)
        {
            var worker = new BookmarkAddSongBookmarkQueueItem(trackToken, callback);
            worker.Enqueue();
        }

        public void AssociateDevice(string deviceId, Action<Exception, BaseResponse> callback)
        {
            var worker = new UserAssociateDeviceQueueItem(deviceId, callback);
            worker.Enqueue();
        }

        public void DisassociateDevice(string deviceId, Action<Exception, BaseResponse> callback)
        {
            var worker = new UserDisassociateDeviceQueueItem(deviceId, callback);
            worker.Enqueue();
        }

        public void MusicSearch(string searchTerm, Action<Exception, MusicSearchResponse, string> callback)
        {
            var worker = new MusicSearchQueueItem(searchTerm, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// Two callbacks go to the queue item: the result callback, which takes an exception and a
        /// string array, and callbackWhenSuppressed, which takes no arguments.
        /// </summary>
        public void AutoComplete(string uriBase, string searchTerm, Action<Exception, string[]> callback, 
            Action callbackWhenSuppressed)
        {
            var worker = new AutocompleteQueueItem(uriBase, searchTerm, callback, callbackWhenSuppressed);
            worker.Enqueue();
        }

        public void UserGetRecentStations(string deviceId, Action<Exception, IEnumerable<Station>> callback)
        {
            var worker = new UserGetRecentStationsQueueItem(deviceId, callback);
            worker.Enqueue();
        }

        public void UserAddRecentStation(string deviceId, Station station, Action<Exception> callback)
        {
            var worker = new UserAddRecentStationQueueItem(deviceId, station, callback);
            worker.Enqueue();
        }

        /// <summary>
        /// Unlike the other recent-station methods, this one takes a userId rather than a deviceId.
        /// </summary>
        public void UserDeleteRecentStation(string userId, string stationToken, Action<Exception> callback)
        {
            var worker = new UserDeleteRecentStationQueueItem(userId, stationToken, callback);
            worker.Enqueue();
        }

        public void DeleteStation(string stationToken, Action<Exception, BaseResponse> callback)
        {
            var worker = new DeleteStationQueueItem(stationToken, callback);
            worker.Enqueue();
        }

        public void UserGetExplicitContentFilter(Action<Exception, UserGetExplicitContentFilterResponse> callback)
        {
            var worker = new UserGetExplicitContentFilterQueueItem(callback);
            worker.Enqueue();
        }

        /// <summary>
        /// The bool is wrapped in a request object here, and this queue item takes the callback
        /// before the request, the reverse of the order used by most queue items above.
        /// </summary>
        public void UserSetExplicitContentFilter(bool filter, Action<Exception, UserSetExplicitContentFilterResponse> callback)
        {
            var request = new UserSetExplicitContentFilterRequest { IsExplicitContentFilterEnabled = filter };
            var worker = new UserSetExplicitContentFilterQueueItem(callback, request);
            worker.Enqueue();
        }

        /// <summary>
        /// Copies the caller's collection into a new array before queuing, so later additions or
        /// removals in the collection do not change the request. For example, a collection of three
        /// ids yields a three-element array filled from index 0. A null collection throws
        /// NullReferenceException at stationIds.Count before anything is queued.
        /// </summary>
        public void UserSetQuickMix(System.Collections.ObjectModel.Collection<string> stationIds, Action<Exception, UserSetQuickMixResponse> callback)
        {
            var request = new UserSetQuickMixRequest();
            var quickMixStationIds = new string[stationIds.Count];
            stationIds.CopyTo(quickMixStationIds, 0);
            request.QuickMixStationIds = quickMixStationIds;
            var worker = new UserSetQuickMixQueueItem(callback, request);
            worker.Enqueue();
        }

        /// <summary>
        /// The station id, recipient addresses and message are combined into one
        /// StationShareStationRequest; the emails array itself is passed along, not copied.
        /// </summary>
        public void StationShareStation(string stationId, string[] emails, string message, Action<Exception, StationShareStationResponse> callback)
        {
            var worker = new StationShareStationQueueItem(callback, new StationShareStationRequest(stationId, emails, message));
            worker.Enqueue();
        }

        /// <summary>
        /// The callback receives a nullable bool, so a result may be true, false or null.
        /// </summary>
        public void TestCheckLicensing(string clientIP, Action<Exception, bool?> callback)
        {
            var worker = new TestCheckLicensingQueueItem(clientIP, callback);
            worker.Enqueue();
        }

    }

}
