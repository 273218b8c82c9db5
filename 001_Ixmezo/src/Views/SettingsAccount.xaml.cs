/*
 * Account settings page that confirms a login through SessionHelper each time it is navigated to,
 * then either prepares its SettingsViewModel or sends the user back to MainPage. The view model is
 * built on the first successful visit and kept in ViewModel. Later visits only call Load again on
 * that same instance.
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
    public partial class SettingsAccount : IxmezoApplicationPage
    {
        /// <summary>
        /// Relative URI that other pages pass to navigation to open this page; a new Uri is built
        /// on every read.
        /// </summary>
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsAccount.xaml", UriKind.Relative); }
        }

        public SettingsAccount() : base(true)
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            if (isLoggedIn)
            {
                if (ViewModel == null)
                {
                    ViewModel = new SettingsViewModel(this, SessionManager.Instance, App.Model);
                }
                ((SettingsViewModel)ViewModel).Load();
            }
            else
            {
                NavigateTo(MainPage.Path());
            }
        }
    }
}
