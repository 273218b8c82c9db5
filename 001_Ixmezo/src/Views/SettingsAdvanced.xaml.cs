/*
 * Advanced settings page that checks the login on each arrival and falls back to MainPage when the
 * check fails. After a successful check, an existing SettingsAdvancedViewModel is refreshed at
 * once. A missing one is created later through the dispatcher queue, so the first visit makes no
 * Refresh call.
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
    public partial class SettingsAdvanced : IxmezoApplicationPage
    {
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsAdvanced.xaml", UriKind.Relative); }
        }

        public SettingsAdvanced() : base(true)
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            if (isLoggedIn)
            {
                if (ViewModel != null)
                {
                    ((SettingsAdvancedViewModel)ViewModel).Refresh();
                }

                // BeginInvoke only queues the callback, so OnNavigatedTo finishes before the view
                // model exists. The null test inside stops a later queued callback from replacing
                // an instance that was already set.
                Deployment.Current.Dispatcher.BeginInvoke(
                   () =>
                   {
                       if (ViewModel == null)
                       {
                           ViewModel = new SettingsAdvancedViewModel(this, SessionManager.Instance, App.Model);
                       }
                   });
            }
            else
            {
                NavigateTo(MainPage.Path());
            }
        }
    }
}
