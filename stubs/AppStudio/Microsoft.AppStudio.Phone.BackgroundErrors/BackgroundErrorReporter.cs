// Replacement for the Microsoft.AppStudio.Phone library's BackgroundErrorReporter (outside code, not served):
// keeps the last error of a background task in the isolated store under its key, and writes it to the console.
using System;

namespace Microsoft.AppStudio.Phone.BackgroundErrors
{
    public class BackgroundErrorReporter : IBackgroundErrorReporter
    {
        private readonly IIsolatedStorageService storage;

        private readonly string applicationName;

        private readonly string key;

        private bool closed;

        public BackgroundErrorReporter(IIsolatedStorageService storage, string applicationName, string key)
        {
            this.storage = storage;
            this.applicationName = applicationName;
            this.key = key;
        }

        public void ReportError(Exception error)
        {
            if (error == null || this.closed)
            {
                return;
            }

            Console.Error.WriteLine(this.applicationName + " background error: " + error);
            this.storage.Write(error.ToString(), this.key);
        }

        public void Close()
        {
            this.closed = true;
        }
    }
}
