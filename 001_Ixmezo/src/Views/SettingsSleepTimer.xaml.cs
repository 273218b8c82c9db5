/*
 * Sleep timer settings page that ties its SettingsSleepTimerViewModel countdown to navigation.
 * Arriving after a successful login check queues either creation of the view model on the first
 * visit or a Reactivate call on later ones. Leaving the page stops the countdown timer, and a
 * failed check sends the user to MainPage.
 */
using Ixmezo.ViewModels;
using Windows.Phone.Speech.Recognition;
using Windows.Phone.Speech.Synthesis;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace Ixmezo.Views
{
    public partial class SettingsSleepTimer : IxmezoApplicationPage
    {
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsSleepTimer.xaml", UriKind.Relative); }
        }

        public SettingsSleepTimer() : base(true)
        {
            InitializeComponent();

            ApplicationBar = new ApplicationBar();
        }

        #region Overrides
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The as cast yields null when no view model has been assigned yet, for example when
            // the page is left before the queued creation ran, and the stop call is then skipped.
            var vm = ViewModel as SettingsSleepTimerViewModel;
            if (vm != null)
            {
                vm.StopCountdownTimer();
            }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            if (!isLoggedIn)
            {
                NavigateTo(MainPage.Path());
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        if (ViewModel == null)
                        {
                            ViewModel = new SettingsSleepTimerViewModel(this, SessionManager.Instance, App.Model);
                        }
                        else
                        {
                            ((SettingsSleepTimerViewModel)ViewModel).Reactivate();
                        }
                    });
            }

            // Runs on every arrival once the await completes, even after a failed check has issued
            // the redirect. It also runs before the queued view model callback executes.
            LoopingSelector.IsExpanded = true;
        }
        #endregion
    }
}
