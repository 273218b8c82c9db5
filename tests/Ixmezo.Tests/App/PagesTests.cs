/*
 * Opens every view of the app in turn through the app's root frame, inside one started app, and
 * checks that each page reaches Loaded with the frame visibility the test expects. A Navigated
 * handler added once keeps the time of the latest navigation. The loop waits for 300 ms with no
 * navigation before each new path, so redirects started by the previous page are over first. For
 * each path, a handler for that path hides the frame and, on Loaded, queues a read of the frame's
 * visibility. The test awaits that reading for at most 20 seconds.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Ixmezo.Views;
using Xunit;

namespace Ixmezo.Tests.App
{
    public class PagesTests
    {
        /// <summary>
        /// Each entry is a relative view URI, some with the query values their page reads. The part
        /// before '?' must name the page class, and the whole string must equal the Uri the frame
        /// reports, or the handler below never matches.
        /// </summary>
        private static readonly string[] Paths =
        {
            "/Views/StartUp.xaml", "/Views/SignIn.xaml", "/Views/Register.xaml", "/Views/ForgotPassword.xaml",
            "/Views/AgeRestriction.xaml", "/Views/FirstRunLockscreen.xaml", "/Views/MainPage.xaml", "/Views/NowPlaying.xaml",
            "/Views/AddVariety.xaml?token=1&name=Jazz", "/Views/AllStations.xaml", "/Views/Genre.xaml",
            "/Views/GenreDetail.xaml?categoryName=Jazz", "/Views/LockScreenPreview.xaml", "/Views/NoConnection.xaml",
            "/Views/Search.xaml?searchText=jazz", "/Views/Settings.xaml", "/Views/SettingsAccount.xaml",
            "/Views/SettingsAdvanced.xaml", "/Views/SettingsLibraries.xaml", "/Views/SettingsPrivacy.xaml",
            "/Views/SettingsShuffle.xaml", "/Views/SettingsSleepTimer.xaml", "/Views/SettingsTermsOfUse.xaml",
            "/Views/TrackInformation.xaml", "/Views/Styles.xaml",
            "/Views/VoiceCommandLaunch.xaml?voiceCommandName=IxmezoPlayTrack&commandMode=voice",
        };

        [Fact]
        public async Task EachPageOpensThroughTheFrameFromItsPath()
        {
            // Paths[0] is StartUp, so the app starts on the same page the loop opens first.
            AppDriver.Start(Paths[0], behindLicenceCheck: false);
            // Starting at now makes the first pass wait 300 ms after the start, as if the start
            // were a navigation.
            DateTime lastShown = DateTime.UtcNow;
            // This handler is never removed and serves every pass, so any navigation, redirects
            // included, pushes the next step back. It returns true only so that the lambda gives
            // Ui a value.
            AppDriver.Ui(() => { Ixmezo.App.RootFrame.Navigated += (sender, e) => lastShown = DateTime.UtcNow; return true; });
            foreach (string path in Paths)
            {
                // A page left signed out moves on (to MainPage, StartUp, SignIn): that ends before the next one opens.
                while (DateTime.UtcNow - lastShown < TimeSpan.FromMilliseconds(300))
                {
                    // Polls every 100 ms. For example, a redirect 250 ms into the window resets
                    // lastShown and starts a new 300 ms wait.
                    await Task.Delay(100);
                }

                // For example, "/Views/Search.xaml?searchText=jazz" splits to
                // "/Views/Search.xaml", and its name is "Search".
                string name = Path.GetFileNameWithoutExtension(path.Split('?')[0]);
                // TrySetResult is used below, so a second Loaded on the same page does not throw
                // on the completed source.
                var loaded = new TaskCompletionSource<Visibility>();
                NavigatedEventHandler navigated = (sender, e) =>
                {
                    // The page is constructed and shown; then its OnNavigatedTo shows the frame again, and Loaded runs.
                    if (e.Content.GetType().Name == name && e.Uri.OriginalString == path)
                    {
                        // Hiding the frame here means that a Visible reading later can only come
                        // from code the page runs after this point.
                        Ixmezo.App.RootFrame.Visibility = Visibility.Collapsed;
                        ((Page)e.Content).Loaded += (o, args) =>
                            Deployment.Current.Dispatcher.BeginInvoke(() => loaded.TrySetResult(Ixmezo.App.RootFrame.Visibility));
                    }
                };
                // The handler is added and the navigation started in one UI call, so the handler
                // is in place before Navigated can fire. Navigate's bool is what Ui gets back.
                AppDriver.Ui(() =>
                {
                    Ixmezo.App.RootFrame.Navigated += navigated;
                    return Ixmezo.App.RootFrame.Navigate(new Uri(path, UriKind.Relative));
                });

                // The 20-second delay turns a page that never loads into a failed assertion naming
                // the path, instead of a hang.
                Assert.True(await Task.WhenAny(loaded.Task, Task.Delay(TimeSpan.FromSeconds(20))) == loaded.Task, path + " not loaded");
                // Result does not block here, because the assertion above only passes once the
                // task has completed.
                Visibility shown = loaded.Task.Result;
                // Removing the handler keeps one more handler from being added to the frame on
                // every pass.
                AppDriver.Ui(() => { Ixmezo.App.RootFrame.Navigated -= navigated; return true; });
                // Styles is the one name for which the frame is expected to stay collapsed. Every
                // other page must have made it visible again.
                Assert.Equal(name == "Styles" ? Visibility.Collapsed : Visibility.Visible, shown);
            }

            // Checks that no exception reached the dispatcher during any of the navigations.
            Assert.Null(Dispatcher.UnhandledException);
            AppDriver.Close();
        }
    }
}
