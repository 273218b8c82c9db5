/*
 * Genre page that shares the app-wide MainViewModel. After a login check it reuses App.MainVm, or
 * creates it with a new BackgroundAudioPlayer and updates recent stations, and then assigns it as
 * this page's view model.
 */
using RalroZa.Helpers;
using System;
using System.Windows.Navigation;

using Ixmezo.ViewModels;

namespace Ixmezo.Views
{
    public partial class Genre : IxmezoApplicationPage
    {
        public Genre() : base(true)
        {
            InitializeComponent();
        }

        public static Uri Path
        {
            get
            {
                return new Uri("/Views/Genre.xaml", UriKind.Relative);
            }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (await SessionHelper.EnsureUserLoggedIn(App.Model))
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    if (this.ViewModel == null)
                    {
                        // Creating App.MainVm here makes it available to any later page that reads
                        // it, and the recent-stations update on this path runs only when the
                        // shared view model is first created.
                        if (App.MainVm == null)
                        {
                            App.MainVm = new MainViewModel(this, SessionManager.Instance, App.Model, new BackgroundAudioPlayer());
                            App.MainVm.UpdateRecentStations(true);
                        }

                        this.ViewModel = App.MainVm;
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
