/*
 * Work item that adds a piece of music, given by token, to an existing station. Both tokens go
 * into the request at construction. Run stamps the sync time and current session token, posts to
 * station.addMusic with the partner id, encoded auth token and user id in the query, and forwards
 * exception and response unchanged.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class StationAddMusicQueueItem : WorkerQueueItem {
        public StationAddMusicQueueItem(string stationToken, string musicToken, Action<Exception, StationAddMusicResponse> callback) {
            Request = new StationAddMusicRequest(stationToken, musicToken);
            Callback = callback;
        }

        public Action<Exception, StationAddMusicResponse> Callback { get; set; }

        protected StationAddMusicRequest Request { get; set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(Request);
            Request.UserAuthToken = SessionHelper.UserAuthToken;
            Action<Exception, StationAddMusicResponse> requestCallback = (exception, response) => {
                Callback(exception, response);
            };
            var uri = string.Format("station.addMusic&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);
            RequestHelper.ExecuteRequest(Request, uri, requestCallback, false, true);
        }
    }
}
