/*
 * Work item that associates a device id with the signed-in user. The constructor builds the
 * request from the id. Run stamps the sync time and session token, then posts to
 * user.associateDevice with the partner id, user id and encoded token in the query, using the same
 * true, true flag pair as device creation. The response is forwarded unchanged.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems
{
    using System;
    using Helpers;
    using Models;

    public class UserAssociateDeviceQueueItem : WorkerQueueItem
    {
        public UserAssociateDeviceQueueItem(string deviceId, Action<Exception, UserAssociateDeviceResponse> callback)
        {
            this.Callback = callback;
            Request = new UserAssociateDeviceRequest(deviceId);
        }

        public Action<Exception, UserAssociateDeviceResponse> Callback { get; private set; }

        public UserAssociateDeviceRequest Request { get; private set; }

        public override void Run()
        {
            SessionHelper.AddSyncTimeToRequest(Request);

            Request.UserAuthToken = SessionHelper.UserAuthToken;
            var authToken = Request.UserAuthToken;
            var userAuthToken = HttpUtility.UrlEncode(authToken);
            var uri = string.Format("user.associateDevice&partner_id={0}&user_id={1}&auth_token={2}", SessionHelper.PartnerId,
                SessionHelper.UserId, userAuthToken);

            RequestHelper.ExecuteRequest(Request, uri, Callback, true, true);
        }
    }
}
