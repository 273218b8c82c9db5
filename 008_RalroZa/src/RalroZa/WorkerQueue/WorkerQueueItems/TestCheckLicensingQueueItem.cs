/*
 * Work item that asks the test.checkLicensing method whether a given client IP is allowed. It
 * sends no sync time or session token, and it passes false for both RequestHelper flags.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems 
{
    using System;
    using Helpers;
    using Models;

    public class TestCheckLicensingQueueItem : WorkerQueueItem 
    {
        private string clientIP;

        public TestCheckLicensingQueueItem(string clientIP, Action<Exception, bool?> callback) 
        {
            this.clientIP = clientIP;
            this.Callback = callback;
        }

        public Action<Exception, bool?> Callback 
        { 
            get; 
            set; 
        }

        public override void Run()
        {
            var request = new TestCheckLicensingRequest();
            request.ClientIP = this.clientIP;

            // The callback gets a tri-state answer: the IsAllowed value when a result came back,
            // or null when the response or its Result is missing, which callers must tell apart
            // from false.
            Action<Exception, TestCheckLicensingResponse> requestCallback = (exception, response) => 
            {
                if (response != null && response.Result != null && response.Result != null) 
                {
                    this.Callback(exception, response.Result.IsAllowed);
                }
                else
                {
                    this.Callback(exception, null);
                }
            };

            var uri = "test.checkLicensing";
            RequestHelper.ExecuteRequest(request, uri, requestCallback, false, false);
        }
    }
}
