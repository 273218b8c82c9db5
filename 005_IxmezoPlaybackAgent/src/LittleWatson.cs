using System;
using Microsoft.AppStudio.Phone;

namespace Ixmezo.PlaybackAgent
{
    public class LittleWatson
    {
        const string BackgroundFilename = "LittleWatsonBackground.txt";

        /// <summary>
        /// Keeps only the latest exception, with the extra text on the first line, then the
        /// message, then the stack trace.
        /// </summary>
        public static void ReportBackgroundException(IStorageService service, Exception exception, string extra)
        {

            // The write starts only once the delete has finished, so it cannot remove the new
            // report; neither is awaited, so both may still be running when this returns.
            service.DeleteFileAsync(BackgroundFilename).ContinueWith(deleted =>
                service.WriteAsync(extra + "\r\n" + exception.Message + "\r\n" + exception.StackTrace,
                    BackgroundFilename));
        }
    }
}
