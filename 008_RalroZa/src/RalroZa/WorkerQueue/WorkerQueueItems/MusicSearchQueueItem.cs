/*
 * Work item that runs a music search for one term and returns the typed response together with
 * that term. The constructor builds the request from the term; Run adds the sync time and session
 * token, then posts to music.search with the partner id, user id and encoded token in the query.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class MusicSearchQueueItem : WorkerQueueItem
    {
        public MusicSearchQueueItem(string searchTerm, Action<Exception, MusicSearchResponse,string> callback) {
            SearchTerm = searchTerm;
            Callback = callback;
            Request = new MusicSearchRequest(searchTerm);
        }

        public Action<Exception, MusicSearchResponse,string> Callback { get; private set; }

        public string SearchTerm { get; set; }

        public MusicSearchRequest Request { get; private set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(Request);
            Request.UserAuthToken = SessionHelper.UserAuthToken;
            var authToken = Request.UserAuthToken;
            var userAuthToken = HttpUtility.UrlEncode(authToken);
            var uri = string.Format("music.search&partner_id={0}&user_id={1}&auth_token={2}", SessionHelper.PartnerId, 
                SessionHelper.UserId, userAuthToken);

            // The wrapper appends SearchTerm, so each response arrives paired with the term that
            // was searched.
            Action<Exception, MusicSearchResponse> postprocessCallback = (Exception exception, MusicSearchResponse response) =>
            {
                Callback(exception, response,SearchTerm);
            };

            RequestHelper.ExecuteRequest(Request, uri, postprocessCallback, false, true);
        }
    }
}
