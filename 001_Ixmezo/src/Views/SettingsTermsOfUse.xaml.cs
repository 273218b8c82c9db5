/*
 * Terms of use page whose code-behind holds no view model and only enforces a login: on each
 * arrival it awaits EnsureUserLoggedIn and navigates to MainPage when that returns false.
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
    public partial class SettingsTermsOfUse : IxmezoApplicationPage
    {
        public static Uri Path
        {
            get { return new Uri("/Views/SettingsTermsOfUse.xaml", UriKind.Relative); }
        }

        /// <summary>
        /// The constructor only loads the XAML layout after passing true to the base page; all
        /// session handling waits until the page is navigated to.
        /// </summary>
        public SettingsTermsOfUse() : base(true)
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

        }
    }
}
