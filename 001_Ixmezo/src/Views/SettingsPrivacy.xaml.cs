/*
 * Privacy settings page that assigns no view model in its code-behind. It only checks the session
 * when navigated to, and redirects to MainPage when EnsureUserLoggedIn reports no logged-in user.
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
    public partial class SettingsPrivacy : IxmezoApplicationPage
    {
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsPrivacy.xaml", UriKind.Relative); }
        }

        public SettingsPrivacy() : base(true)
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The base call runs first, so inherited navigation handling is finished before this
            // check. The result of the check alone decides whether the page stays.
            bool isLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);
            if (!isLoggedIn)
            {
                NavigateTo(MainPage.Path());
            }

        }
    }
}
