/*
 * Work item that bookmarks one track. Run fills the request with the sync time and the current
 * session token, then posts it to bookmark.addSongBookmark with the partner id, encoded auth token
 * and user id in the query. Only the exception is reported to the callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class BookmarkAddSongBookmarkQueueItem : WorkerQueueItem {
        private string trackToken;

        public BookmarkAddSongBookmarkQueueItem(string trackToken, Action<Exception> callback) {
            this.trackToken = trackToken;
            this.Callback = callback;
        }
        public Action<Exception> Callback { get; set; }

        public override void Run() {
            var request = new BookmarkAddSongBookmarkRequest();

            SessionHelper.AddSyncTimeToRequest(request);
            request.UserAuthToken = SessionHelper.UserAuthToken;
            request.TrackToken = this.trackToken;

            // The response body is dropped, so a null exception is the only success signal the
            // caller gets.
            Action<Exception, BookmarkAddSongBookmarkResponse> requestCallback = (exception, response) => {
                this.Callback(exception);
            };

            var uri = string.Format("bookmark.addSongBookmark&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

            RequestHelper.ExecuteRequest(request, uri, requestCallback, false, true);
        }
    }
}
