/*
 * Shows settings only to a logged-in user: after the login check it creates a SettingsViewModel
 * once and loads it on every arrival, and otherwise sends the user to the main page.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Ixmezo.Helpers;
using Ixmezo.ViewModels;
using RalroZa.Helpers;

namespace Ixmezo.Views
{
    public partial class Settings : IxmezoApplicationPage
    {
        public Settings()
            : base(true)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// URI to this page: /Views/Settings.xaml
        /// </summary>
        /// <value>.xaml page URI</value>
        public static Uri Path
        {
            get { return new Uri("/Views/Settings.xaml", UriKind.Relative); }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);


            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            // Load runs on each arrival, not only when the view model is new, so the view model is
            // loaded again every time the page is shown.
            if (isLoggedIn)
            {
                if (this.ViewModel == null)
                {
                    this.ViewModel = new SettingsViewModel(this, SessionManager.Instance, App.Model);
                }

                (this.ViewModel as SettingsViewModel).Load();
            }
            else
            {
                // Redirect back to Main, which will handle logging in.
                this.NavigateTo(MainPage.Path());
            }
        }
    }
}
