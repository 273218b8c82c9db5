/*
 * Work item that sends a caller-built partner-admin login request under the bare method name
 * auth.partnerAdminLogin. It adds no partner, user or auth token query values and passes the typed
 * response straight to the callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using Helpers;
    using Models;

    public class AuthPartnerAdminLoginQueueItem : WorkerQueueItem {
        public AuthPartnerAdminLoginQueueItem(PartnerAdminLoginRequest request, Action<Exception, PartnerAdminLoginResponse> callback) {
            Request = request;
            Callback = callback;
        }

        public PartnerAdminLoginRequest Request { get; private set; }

        public Action<Exception, PartnerAdminLoginResponse> Callback { get; private set; }

        public override void Run() {
            RequestHelper.ExecuteRequest(Request, "auth.partnerAdminLogin", Callback, true, false);
        }
    }
}
