/*
 * Queued job that builds a user.sleepSong request for one track from SessionHelper's sync time,
 * auth token, partner id and user id, then hands it to RequestHelper.
 */
using System;
using RalroZa.Helpers;
using RalroZa.Models;

namespace RalroZa.WorkerQueue.WorkerQueueItems
{
    public class UserSleepSongQueueItem : WorkerQueueItem
    {
        private string trackToken;

        public UserSleepSongQueueItem(string trackToken, Action<Exception> callback)
        {
            this.trackToken = trackToken;
            this.Callback = callback;
        }

        public Action<Exception> Callback { get; set; }

        public override void Run()
        {
            var request = new UserSleepSongRequest();
            SessionHelper.AddSyncTimeToRequest(request);

            request.UserAuthToken = SessionHelper.UserAuthToken;
            request.TrackToken = this.trackToken;

            // Wraps the stored one-argument Callback; the response is dropped, so callers only
            // learn whether an exception occurred.
            Action<Exception, UserSleepSongResponse> callback = (exception, response) =>
            {
                this.Callback(exception);
            };

            // Only the auth token is URL-encoded for the query string.
            string uri = string.Format("user.sleepSong&partner_id={0}&auth_token={1}&user_id={2}",
                    SessionHelper.PartnerId,
                    HttpUtility.UrlEncode(SessionHelper.UserAuthToken),
                    SessionHelper.UserId);

            RequestHelper.ExecuteRequest(request, uri, callback, false, true);
        }
    }
}
