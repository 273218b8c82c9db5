/*
 * Drives the settings pages through AppDriver and the Phone helpers: the options list with its
 * pages and links, and the explicit filter toggle held while its call runs. It also covers
 * advanced settings feeding the agent's next fill, the sleep timer, the lock screen provider flow,
 * and the crash report offered after an agent error. ViewModel<T> starts a page, waits until the
 * root frame shows a page whose DataContext is T, lets pending work settle and returns that view
 * model. Several tests restore shared settings or service state before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixmezo.LockScreenAgent;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Ixmezo.Views;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using RalroZa.SleepFunction;
using Windows.Phone.System.UserProfile;
using Windows.System;
using Xunit;
using static Ixmezo.Tests.App.AppDriver;
using PhoneLockScreen = Windows.Phone.System.UserProfile.LockScreen;
using SettingsPage = Ixmezo.Views.Settings;
using SignInPage = Ixmezo.Views.SignIn;
using TimerState = Ixmezo.ViewModels.SettingsSleepTimerViewModel.AppBarState;

namespace Ixmezo.Tests.Settings
{
    public class SettingsTests
    {
        private static T ViewModel<T>(string path)
        {
            Start(path);
            Phone.WaitFor(() => Ui(() => Ixmezo.App.RootFrame.Content as System.Windows.FrameworkElement)?.DataContext is T, "the page of " + path);
            Settle();
            return (T)Ui(() => ((System.Windows.FrameworkElement)Ixmezo.App.RootFrame.Content).DataContext);
        }

        private static Type Shown()
        {
            return Ui(() => Ixmezo.App.RootFrame.Content.GetType());
        }

        [Fact]
        public void SettingsOptionsOpenTheirPagesAndLinks()
        {
            AppDriver.SignIn();
            var vm = ViewModel<SettingsViewModel>(SettingsPage.Path.OriginalString);

            // The options must come in this order, since the commands below are picked by index.
            Assert.Equal(new[] { "account", "advanced", "Ixmezo One", "lock screen" }, vm.Options.Select(o => o.DisplayName));
            Assert.Equal(typeof(Ixmezo.App).Assembly.GetName().Version.ToString(), vm.VersionNumber);
            Assert.Equal("1.0.0.0", vm.VersionNumberDate);
            var pages = new Dictionary<ICommand, Type>
            {
                { vm.Options[0].SettingCommand, typeof(SettingsAccount) }, { vm.Options[1].SettingCommand, typeof(SettingsAdvanced) },
                { vm.Options[3].SettingCommand, typeof(LockScreenPreview) }, { vm.LockScreenPageCommand, typeof(LockScreenPreview) },
                { vm.NoticesCommand, typeof(SettingsLibraries) },
            };
            // Each command must open its page; Back then returns, and waiting for the settings
            // page again keeps the next command from running on the wrong page.
            foreach (var page in pages)
            {
                Ui(() => page.Key.Execute(null));
                Phone.WaitFor(() => Shown() == page.Value, page.Value.Name);
                Ui(() => Ixmezo.App.RootFrame.PressBackKey());
                WaitForPage<SettingsPage>();
            }

            var links = new Dictionary<ICommand, string>
            {
                { vm.Options[2].SettingCommand, AppResources.IxmezoOneUri }, { vm.HelpCommand, AppResources.SettingsHelpUri },
                { vm.TermsOfUseCommand, AppResources.SettingsTermsOfUseUri }, { vm.PrivacyCommand, AppResources.SettingsPrivacyUri },
            };
            foreach (var link in links)
            {
                Ui(() => link.Key.Execute(null));
                // Each link command must show a browser task whose URI is exactly the resource
                // value.
                Phone.WaitFor(() => WebBrowserTask.Shown.Count > 0 && WebBrowserTask.Shown.Last().Uri.ToString() == link.Value, link.Value);
            }

            // Opening the links leaves the settings page showing.
            Assert.Equal(typeof(SettingsPage), Shown());
            Close();
        }

        [Fact]
        public void ExplicitFilterIsReadAndSetWithTheToggleHeldWhileTheCallRuns()
        {
            string email = AppDriver.SignIn();
            var vm = ViewModel<SettingsViewModel>(SettingsAccount.Path.OriginalString);
            // The account page shows the signed-in email as the user name.
            Assert.Equal(email, vm.UserName);

            // Holding Server.Sync keeps the filter read pending while the flags are checked:
            // progress on and toggle off.
            lock (Server.Sync)
            {
                // the binding's first read of the progress flag asks the service
                Assert.True(Ui(() => vm.ServerCallProgressBarFlag));
                Assert.False(Ui(() => vm.ToggleIsEnabled));
            }

            Phone.WaitFor(() => Ui(() => vm.ToggleIsEnabled), "the filter read");
            // Once read, the fresh account's filter shows as on.
            Assert.True(vm.FilterOn);
            lock (Server.Sync)
            {
                // Turning the filter off starts the set call, and the toggle stays disabled until
                // that call answers.
                Ui(() => vm.FilterOn = false);
                Assert.False(Ui(() => vm.ToggleIsEnabled));
            }

            Phone.WaitFor(() => Ui(() => vm.ToggleIsEnabled), "the filter set");
            lock (Server.Sync)
            {
                Assert.True(Server.Users[email].ExplicitContentFilter);
            }

            // the callback frees the toggle before it marks the playlist
            Phone.WaitFor(() => SessionHelper.ShouldClearPlaylist(), "the playlist marked for clearing");
            // The mark is cleared so that later tests start without it.
            SessionHelper.ClearShouldClearPlaylist();

            // a change the service refuses (it does not know the partner) leaves the toggle usable as it was
            string partner = SessionHelper.PartnerId;
            // The partner id is swapped for "0" only for this change and is put back once the
            // error message shows.
            SessionHelper.PartnerId = "0";
            Ui(() => vm.FilterOn = true);
            Phone.WaitFor(() => Messages.Contains(": " + AppResources.Error_1010), "the failure told");
            SessionHelper.PartnerId = partner;
            Assert.True(Ui(() => vm.ToggleIsEnabled));
            // The refused change leaves FilterOn at its earlier value, off.
            Assert.False(vm.FilterOn);
            Close();
        }

        [Fact]
        public async Task AdvancedSettingsAreSavedAndTheAgentsNextFillTakesTheChosenQuality()
        {
            AppDriver.SignIn();
            var vm = ViewModel<SettingsAdvancedViewModel>(SettingsAdvanced.Path.OriginalString);

            Ui(() => { vm.HigherAudioQuality = true; vm.ConserveBattery = false; });
            // The settings are checked after the page closes; with battery conserving off, the
            // test expects idle detection to be disabled.
            Close();
            Assert.Equal(AudioQualitySetting.High, SessionHelper.Settings.SelectedAudioQuality);
            Assert.False(SessionHelper.Settings.BatteryConserve);
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.UserIdleDetectionMode);

            // the fill that the agent's GetNextTrack makes for the station playing
            Station station = RadioClient.NewStation();
            SessionManager.Instance.WriteStationSessionToIsolatedStorage(station.StationToken, station.Name, station.ArtUrl, false);
            // The playlist starts empty, so every track checked below comes from this Fill.
            var playlist = new Playlist(new AudioTrack[0]);
            Assert.True(await playlist.Fill(CurrentStation.LoadNowPlayingStation(), RadioClient.Model));
            // Tracks whose album is "Ixmezo" are left out; every other source must be the
            // high-quality URL.
            Assert.All(playlist.AudioTracks.Where(t => t.Album != "Ixmezo"), t => Assert.EndsWith("/highQuality.wav", t.Source.ToString()));
            // The defaults are put back so later tests run with medium quality and battery
            // conserving on.
            SessionHelper.Settings.SelectedAudioQuality = AudioQualitySetting.Medium;
            SessionHelper.Settings.BatteryConserve = true;
        }

        [Fact]
        public void SleepTimerSetsPausesResumesClearsAndExpiresWhenTheAgentSleeps()
        {
            Station station = Phone.Play();
            // Clears any fired mark left by an earlier timer before the page opens.
            SleepTimer.UnmarkAsFired();
            var vm = ViewModel<SettingsSleepTimerViewModel>(SettingsSleepTimer.Path.OriginalString);
            Assert.Equal(TimerState.NoTimer, vm.MenuState);

            // Choosing 15 minutes must start the timer with its threshold 15 minutes ahead, within
            // a 0.1-minute margin.
            Ui(() => { vm.SleepTimes.SelectedItem = "15"; vm.SetTimerCommand.Execute(null); });
            Assert.Equal(TimerState.TimerGoing, vm.MenuState);
            Assert.InRange(SleepTimer.GetExistingTimer().SleepThreshold, DateTime.Now.AddMinutes(14.9), DateTime.Now.AddMinutes(15));
            Phone.WaitFor(() => Ui(() => vm.TimeRemaining) == "14:59", "the countdown");
            Ui(() => vm.PauseResumeCommand.Execute(null));
            Assert.Equal(TimerState.TimerPaused, vm.MenuState);
            Assert.True(SleepTimer.GetExistingTimer().IsPaused);
            // resumed 20 minutes on, past the 15 it was set for: the time left runs from now
            SleepTimer paused = SleepTimer.GetExistingTimer();
            // All three stored times move back 20 minutes together, so the pause began 20 minutes
            // ago and the threshold passed 5 minutes ago.
            paused.OriginalDateTime = paused.OriginalDateTime.AddMinutes(-20);
            paused.PauseTime = paused.PauseTime.AddMinutes(-20);
            paused.SleepThreshold = paused.SleepThreshold.AddMinutes(-20);
            paused.Save();
            Ui(() => vm.PauseResumeCommand.Execute(null));
            Assert.Equal(TimerState.TimerGoing, vm.MenuState);
            Assert.False(SleepTimer.GetExistingTimer().IsPaused);
            // After resuming, the threshold sits about 15 minutes from now again, not in the past.
            Assert.InRange(SleepTimer.GetExistingTimer().SleepThreshold, DateTime.Now.AddMinutes(14.9), DateTime.Now.AddMinutes(15));
            Ui(() => vm.ClearTimerCommand.Execute(null));
            Assert.Equal(TimerState.NoTimer, vm.MenuState);
            Assert.Null(SleepTimer.GetExistingTimer());

            // five minutes set; the page opens again just as the clock has moved on five minutes
            Ui(() =>
            {
                vm.SleepTimes.SelectedItem = "5";
                vm.SetTimerCommand.Execute(null);
                // The timer edit is queued on the dispatcher, so it runs only after this UI
                // callback has set the timer, started the navigation and returned.
                Ixmezo.App.RootFrame.Navigate(SettingsSleepTimer.Path);
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    SleepTimer timer = SleepTimer.GetExistingTimer();
                    timer.OriginalDateTime = timer.OriginalDateTime.AddMinutes(-5);
                    timer.SleepThreshold = timer.SleepThreshold.AddMinutes(-5);
                    timer.Save();
                });
            });
            // Waits for a new view model instance, so the page read below is the one opened after
            // the clock shift.
            Phone.WaitFor(() => Ui(() => ((System.Windows.FrameworkElement)Ixmezo.App.RootFrame.Content).DataContext) is SettingsSleepTimerViewModel next && next != vm, "the page again");
            vm = (SettingsSleepTimerViewModel)Ui(() => ((System.Windows.FrameworkElement)Ixmezo.App.RootFrame.Content).DataContext);
            // The reopened page finds the threshold passed and shows the expired text; the agent's
            // pause and the page's clearing follow.
            Assert.Equal(AppResources.SleepTimerPageExpired, vm.TimeRemaining);
            Phone.WaitFor(() => Phone.Player.PlayerState == PlayState.Paused, "the agent's sleep pause");
            Phone.WaitFor(() => Ui(() => vm.MenuState) == TimerState.NoTimer, "the page cleared");
            Close();

            // "tune into your favorite station to carry on", as the sleep toast says
            Phone.StartStation(station.StationToken, station.Name, station.ArtUrl);
            Phone.WaitFor(() => Phone.IsPlaying(station.StationToken), "playing again");
        }

        [Fact]
        public void LockScreenFirstRunAndPreviewAskForTheProviderRightAndShowTheTrack()
        {
            // Starts a station only when nothing is playing, so the lock screen has a track to
            // show.
            if (Phone.Player.PlayerState != PlayState.Playing)
            {
                Phone.Play();
            }

            // The lock screen content and the provider flag are reset, so the first-run page
            // starts from the state of a fresh install.
            Ui(() => LockScreenHelper.ClearLockScreen());
            LockScreenManager.IsProvidedByCurrentApplication = false;
            var vm = ViewModel<FirstRunLockscreenViewModel>(FirstRunLockscreen.Path.OriginalString);

            // Rejecting goes to the main page and leaves the app not the provider; confirming, on
            // a reopened page, makes it the provider and sets an image under /Lockscreen/.
            Ui(() => vm.RejectContinueCommand.Execute(null));
            WaitForPage<MainPage>();
            Assert.False(LockScreenManager.IsProvidedByCurrentApplication);
            vm = (FirstRunLockscreenViewModel)Open<FirstRunLockscreen>(FirstRunLockscreen.Path.OriginalString).DataContext;
            Ui(() => vm.ConfirmContinueCommand.Execute(null));
            WaitForPage<MainPage>();
            Assert.True(LockScreenManager.IsProvidedByCurrentApplication);
            Assert.Contains("/Lockscreen/", PhoneLockScreen.GetImageUri().ToString());

            // the preview's link leaves for the phone's settings, where the user picks another app
            var preview = (LockScreenPreviewViewModel)Open<LockScreenPreview>(LockScreenPreview.Path.OriginalString).DataContext;
            var raised = new List<string>();
            preview.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            // The preview's command must launch the lock screen settings URI.
            Ui(() => preview.LockScreenCommand.Execute(null));
            Assert.Equal(new Uri("ms-settings-lock:"), Launcher.Launched.Last());
            // Deactivating, turning the provider flag off and activating again mirrors a return
            // from settings where another app was picked; the preview must then raise
            // IsLockScreenProvider and read false.
            Ui(() => Ixmezo.App.RootFrame.Deactivate());
            LockScreenManager.IsProvidedByCurrentApplication = false;
            Ui(() => Ixmezo.App.RootFrame.Activate(false));
            Settle();
            Assert.Contains("IsLockScreenProvider", raised);
            Assert.False(preview.IsLockScreenProvider);
            Ui(() => preview.IsLockScreenProvider = true);
            Assert.True(preview.IsLockScreenProvider);
            Close();
        }

        [Fact]
        public void CrashReportIsOfferedByMailOnceAtTheNextPage()
        {
            // a station plays, then the service loses its tracks: the next can't be loaded, and the agent's OnError meets it
            Station station = Phone.Play();
            lock (Server.Sync)
            {
                // The matching plays are copied to a list before removal, because removing from
                // the dictionary while enumerating its Values would throw.
                foreach (Server.Play play in Server.Plays.Values.Where(p => p.StationToken == station.StationToken).ToList())
                {
                    Server.Plays.Remove(play.Token);
                }
            }

            Phone.Player.SkipNext();
            // The agent's error is expected to leave its report in this isolated storage file.
            Phone.WaitFor(() => IsolatedStorageService.Instance.FileExists("LittleWatsonBackground.txt"), "the agent's report");

            // Opening the sign-in page must offer the report once: one message, one mail whose
            // body starts with an OnError line and later holds 404, and the report file removed.
            Start(SignInPage.Path().OriginalString);
            WaitForPage<SignInPage>();
            Settle();
            Assert.Single(Messages);
            Assert.Matches("^OnError\r\n.*404", EmailComposeTask.Shown.Single().Body);
            Assert.False(IsolatedStorageService.Instance.FileExists("LittleWatsonBackground.txt"));

            // Another page opened afterwards must not offer the report again.
            Open<LockScreenPreview>(LockScreenPreview.Path.OriginalString);
            Settle();
            Assert.Single(Messages);
            Assert.Single(EmailComposeTask.Shown);
            Close();
        }
    }
}
