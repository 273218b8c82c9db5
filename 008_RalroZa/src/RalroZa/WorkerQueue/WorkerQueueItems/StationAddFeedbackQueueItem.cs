/*
 * Work item that records feedback on one track. The track token and the isPositive flag are
 * captured at construction; Run builds a fresh request with the sync time and session token, then
 * posts it to station.addFeedback with the partner id, encoded auth token and user id in the
 * query.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class StationAddFeedbackQueueItem : WorkerQueueItem {
        private string trackToken;
        private bool isPositive;

        public StationAddFeedbackQueueItem(string trackToken, bool isPositive, Action<Exception> callback) {
            this.trackToken = trackToken;
            this.isPositive = isPositive;
            this.Callback = callback;
        }
        public Action<Exception> Callback { get; set; }

        public override void Run() {
            var request = new StationAddFeedbackRequest();

            SessionHelper.AddSyncTimeToRequest(request);
            request.UserAuthToken = SessionHelper.UserAuthToken;
            request.TrackToken = this.trackToken;
            request.IsPositive = this.isPositive;

            // Any response content is ignored, so a null exception is the caller's only indication
            // of success.
            Action<Exception, StationAddFeedbackResponse> requestCallback = (exception, response) => {
                this.Callback(exception);
            };

            var uri = string.Format("station.addFeedback&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);

            RequestHelper.ExecuteRequest(request, uri, requestCallback, false, true);
        }
    }
}
