namespace Ixmezo.Helpers
{
    using System.Windows;
    using Microsoft.AppStudio.Phone;
    using Microsoft.Phone.Tasks;

    /// <summary>
    /// The app's side of the crash report that the background agent writes (Ixmezo.PlaybackAgent.LittleWatson).
    /// </summary>
    public class LittleWatson
    {
        const string BackgroundFilename = "LittleWatsonBackground.txt";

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
