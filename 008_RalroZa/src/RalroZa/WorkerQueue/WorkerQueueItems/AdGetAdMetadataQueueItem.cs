/*
 * Work item that fetches metadata for one advert token and hands the caller an AdMetadata built
 * from the reply. Run builds the request from session values when the item executes, not at
 * construction. The callback receives null metadata when the response or its Result is missing,
 * alongside whatever exception was reported.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class AdGetAdMetadataQueueItem : WorkerQueueItem {
        private string advertToken;

        public AdGetAdMetadataQueueItem(string advertToken, Action<Exception, AdMetadata> callback)
        {
            this.advertToken = advertToken;
            this.Callback = callback;
        }
        public Action<Exception, AdMetadata> Callback { get; set; }

        public override void Run() {
            var request = new AdGetAdMetadataRequest();

            SessionHelper.AddSyncTimeToRequest(request);
            request.UserAuthToken = SessionHelper.UserAuthToken;
            request.AdToken = this.advertToken;

            Action<Exception, AdGetAdMetadataResponse> requestCallback = (exception, response) => {
                if (response != null && response.Result != null) {
                    // The request's token is copied onto the result before conversion, so the
                    // returned AdMetadata carries the token that was asked about.
                    response.Result.AdToken = request.AdToken;
                    this.Callback(exception, response.Result.AsAdMetadata());
                } else {
                    this.Callback(exception, null);
                }
            };
            var uri = string.Format("ad.getAdMetadata&partner_id={0}&auth_token={1}&user_id={2}",
                SessionHelper.PartnerId, System.Net.HttpUtility.UrlEncode(SessionHelper.UserAuthToken), SessionHelper.UserId);
            
            RequestHelper.ExecuteRequest(request, uri, requestCallback, false, true);
        }
    }
}
