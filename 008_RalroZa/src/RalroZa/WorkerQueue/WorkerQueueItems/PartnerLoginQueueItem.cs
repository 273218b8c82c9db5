/*
 * Work item that sends a caller-built partner login request to auth.partnerLogin with no query
 * values. It first forces ReturnUpdatePromptVersions to true, overriding whatever the caller set,
 * and the typed response goes straight to the callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class PartnerLoginQueueItem : WorkerQueueItem {
        public PartnerLoginQueueItem(PartnerLoginRequest request, Action<Exception, PartnerLoginResponse> callback) {
            Request = request;
            Callback = callback;
        }

        public PartnerLoginRequest Request { get; private set; }

        public Action<Exception, PartnerLoginResponse> Callback { get; private set; }

        public override void Run() {
            Request.ReturnUpdatePromptVersions = true;

            RequestHelper.ExecuteRequest(Request, "auth.partnerLogin", Callback, true, false);
        }
    }
}
