/*
 * Work item that registers the device using a caller-supplied request, which Run completes from
 * session state: sync time, partner admin token, device id as the model, device description and a
 * fixed version of 5. The partner admin token, not a user token, is URL-encoded into the query,
 * and the response passes straight to the callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class DeviceCreateDeviceQueueItem : WorkerQueueItem {
        public DeviceCreateDeviceQueueItem(DeviceCreateDeviceRequest request, Action<Exception, DeviceCreateDeviceResponse> callback) {
            Request = request;
            Callback = callback;
        }

        public DeviceCreateDeviceRequest Request { get; private set; }

        public Action<Exception, DeviceCreateDeviceResponse> Callback { get; private set; }

        public override void Run() {
            SessionHelper.AddSyncTimeToRequest(Request);

            Request.PartnerAdminAuthToken = SessionHelper.PartnerAuthToken;
            Request.DeviceModel = SessionHelper.DeviceID;
            Request.Description = SessionHelper.DeviceDescription;
            Request.Version = "5";
            
            var authToken = Request.PartnerAdminAuthToken;

            var userAuthToken = HttpUtility.UrlEncode(authToken);

            var uri = string.Format("device.createDevice&partner_id={0}&auth_token={1}", SessionHelper.PartnerId, userAuthToken);

            RequestHelper.ExecuteRequest(Request, uri, Callback, true, true);
        }
    }
}
