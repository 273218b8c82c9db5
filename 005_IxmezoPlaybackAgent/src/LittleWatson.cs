using System;
using System.Windows;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.Tasks;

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

            // Neither task is awaited, so the delete and the write may overlap or still be running
            // when this returns.
            service.DeleteFileAsync(BackgroundFilename);
            service.WriteAsync(extra + "\r\n" + exception.Message + "\r\n" + exception.StackTrace,
                    BackgroundFilename);
        }

        /// <summary>
        /// Offers to e-mail the report that the agent left, then deletes it; with no report nothing shows.
        /// </summary>
        public static void CheckForPreviousException()
        {
            IsolatedStorageService storage = IsolatedStorageService.Instance;
            if (!storage.FileExists(BackgroundFilename))
            {
                return;
            }

            string report = storage.Read(BackgroundFilename);
            storage.DeleteFile(BackgroundFilename);
            if (MessageBox.Show("A problem occurred the last time Ixmezo ran. Would you like to send a report by e-mail?",
                    "Problem report", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                new EmailComposeTask { To = "support@localhost", Subject = "Ixmezo problem report", Body = report }.Show();
            }
        }
    }
}
