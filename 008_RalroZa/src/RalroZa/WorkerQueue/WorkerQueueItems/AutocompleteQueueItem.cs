/*
 * Work item that fetches autocomplete suggestions over plain HTTP rather than through
 * RequestHelper. All instances share one static WebClient; while it is still busy with an earlier
 * download, the item is dropped and CallbackWhenSuppressed runs instead. The reply text is split
 * into lines and returned to Callback.
 */
namespace RalroZa.WorkerQueue.WorkerQueueItems {
    using System;
    using System.Net;
    using Helpers;

    public class AutocompleteQueueItem : WorkerQueueItem {
        private static readonly WebClient AutoCompleteClient = new WebClient();

        public AutocompleteQueueItem(string uriBase, string searchTerm, Action<Exception, string[]> callback, Action callbackWhenSuppressed) {
            UriBase = uriBase;
            SearchTerm = searchTerm;
            Callback = callback;
            CallbackWhenSuppressed = callbackWhenSuppressed;
        }

        public string SearchTerm { get; set; }

        public Action<Exception, string[]> Callback { get; private set; }

        public Action CallbackWhenSuppressed { get; private set; }

        public string UriBase { get; set; }

        /// <summary>
        ///     Since the net line responder battles under heavy load, we need to throttle the speed in which we can send
        ///     messages.  If the client is busy, don't bother sending this queued item, and call the "CallbackWhenSuppressed"
        ///     instead.
        /// </summary>
        public override void Run() {
            var authToken = SessionHelper.UserAuthToken;
            var userAuthToken = HttpUtility.UrlEncode(authToken);
            var searchTerm = SearchTerm;
            // The auth token is URL-encoded and the term escaped, so a term such as rock & roll is
            // sent as rock%20%26%20roll.
            var autocompleteUri = string.Format("{0}?auth_token={1}&query={2}&stations=yes", UriBase, userAuthToken, Uri.EscapeDataString(searchTerm));
            if (!AutoCompleteClient.IsBusy) {
                Action<Exception, string[]> callbackWrapper = (exception, response) => Callback(exception, response);

                System.Net.DownloadStringCompletedEventHandler completionHandler = null;
                // The handler detaches itself first because the client is shared, and a handler
                // left attached would also fire for the next item's download.
                completionHandler = (sender, args) => {
                    AutoCompleteClient.DownloadStringCompleted -= completionHandler;
                    string[] result = null;
                    if (args.Error == null) {
                        result = args.Result.Split('\n');
                        // Element 0 of the reply is overwritten with the search term, so the
                        // returned array starts with the query that produced it; on error the
                        // array stays null.
                        result[0] = searchTerm;
                    }
                    callbackWrapper(args.Error, result);
                };

                AutoCompleteClient.DownloadStringCompleted += completionHandler;
                AutoCompleteClient.DownloadStringAsync(new Uri(autocompleteUri));
            } else {
                this.CallbackWhenSuppressed();
            }
        }
    }
}
