/*
 * Work item that deletes the station whose token was given at construction. The request object is
 * built once, but the sync time and session auth token are stamped in Run, so they reflect the
 * session when the item reaches the worker thread. The typed response goes unchanged to the
 * callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class DeleteStationQueueItem : WorkerQueueItem {
        public DeleteStationQueueItem(string stationToken, Action<Exception, DeleteStationResponse> callback) {
            Request = new DeleteStationRequest(stationToken);
            Callback = callback;
        }

        protected DeleteStationRequest Request { get; set; }

        protected Action<Exception, DeleteStationResponse> Callback { get; set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(Request);
            Request.UserAuthToken = SessionHelper.UserAuthToken;
            var authToken = Request.UserAuthToken;
            var userAuthToken = HttpUtility.UrlEncode(authToken);
            var uri = string.Format("station.deleteStation&partner_id={0}&user_id={1}&auth_token={2}", SessionHelper.PartnerId,
                SessionHelper.UserId, userAuthToken);

            RequestHelper.ExecuteRequest(Request, uri, Callback, false, true);
        }
    }
}
