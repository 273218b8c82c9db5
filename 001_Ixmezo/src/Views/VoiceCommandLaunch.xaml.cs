/*
 * Lands a voice command launch. It empties the back stack, then awaits a login check: a signed-out
 * user goes to StartUp with this page's URI as the deep link, so the page reopens after sign-in.
 * Otherwise the query string is parsed into a voice command, handed with a new
 * BackgroundAudioPlayer to a view model, and processed at once; leaving the page drops the view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ixmezo.Helpers;
using Ixmezo.Speech;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using RalroZa.Models;

namespace Ixmezo.Views
{
    public partial class VoiceCommandLaunch : IxmezoApplicationPage
    {
        public VoiceCommandLaunch()
            : base(authRequired: false)
        {
            InitializeComponent();
        }

        public static Uri Path
        {
            get { return new Uri("/Views/VoiceCommandLaunch.xaml", UriKind.Relative); }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            while (NavigationService.CanGoBack)
            {
                NavigationService.RemoveBackEntry();
            }
            
            if (!await SessionHelper.EnsureUserLoggedIn(App.Model))
            {
                // e.Uri includes the query string, so the voice command parameters survive the
                // trip through StartUp.
                this.NavigationService.Navigate(StartUp.DeepLinkPath(new Uri(e.Uri.ToString(), UriKind.Relative)));
            }
            else
            {
                IxmezoVoiceCommand voiceCommand = App.IxmezoVoiceCommandService.ProcessCommandQueryString(this.NavigationContext.QueryString);

                var viewModel = new VoiceCommandLaunchViewModel(this, SessionManager.Instance, App.Model,
                    new BackgroundAudioPlayer(), voiceCommand);

                this.ViewModel = viewModel;
                viewModel.ProcessCommand();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.ViewModel = null;
        }
    }
}
