/*
 * Work item that shares a station using a caller-built request. Run adds only the sync time and
 * session auth token before posting to station.shareStation. The constructor takes the callback
 * before the request, the reverse of the other items.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class StationShareStationQueueItem : WorkerQueueItem {
        private StationShareStationRequest request;

        public StationShareStationQueueItem(Action<Exception, StationShareStationResponse> callback, StationShareStationRequest request) {
            this.Callback = callback;
            this.request = request;
        }

        public Action<Exception, StationShareStationResponse> Callback { get; set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(request);

            request.UserAuthToken = SessionHelper.UserAuthToken;

            // The callback gets the exception and the response as received, including null when no
            // response arrived.
            Action<Exception, StationShareStationResponse> requestCallback = (exception, response) => {
                if (response != null) {
                    this.Callback(exception, response);
                } else {
                    this.Callback(exception, null);
                }
            };
            var uri = string.Format("station.shareStation&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

            RequestHelper.ExecuteRequest(request, uri, requestCallback, false, true);
        }
    }
}
