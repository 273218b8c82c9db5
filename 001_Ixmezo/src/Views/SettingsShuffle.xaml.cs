/*
 * Shuffle settings page that checks the login on arrival and, on success, queues creation of its
 * SettingsShuffleViewModel on the UI dispatcher; a failed check sends the user to MainPage. The
 * view model is created once and then reused, and no refresh or reload call is made here on later
 * visits.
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
    public partial class SettingsShuffle : IxmezoApplicationPage
    {
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsShuffle.xaml", UriKind.Relative); }
        }

        public SettingsShuffle() : base(true)
        {
            InitializeComponent();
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
                // Creation is queued rather than done inline, so OnNavigatedTo returns before
                // ViewModel is set. The null test inside the callback keeps the first instance on
                // every later visit.
                Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        if (ViewModel == null)
                        {
                            ViewModel = new SettingsShuffleViewModel(this, SessionManager.Instance, App.Model);
                        }
                    });
            }

        }
    }
}
