/*
 * Page for adding a variety to a station. Path builds its URI with the station token and name in
 * the query string. After a login check, OnNavigatedTo creates an AddVarietyViewModel bound to
 * ResultsList and copies those two values into it. Leaving by Back releases the result images, and
 * pressing Enter takes focus off the text box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

using Ixmezo.ViewModels;
using Ixmezo.Helpers;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using RalroZa.Helpers;

namespace Ixmezo.Views
{
    public partial class AddVariety : IxmezoApplicationPage
    {
        public AddVariety()
            : base(true)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both values are URL-encoded so that an &amp; or = in a name cannot break the query
        /// string; OnNavigatedTo reads them back under the keys token and name.
        /// </summary>
        public static Uri Path(string stationToken, string stationName)
        {
            return new Uri(String.Format("/Views/AddVariety.xaml?token={0}&name={1}",
                HttpUtility.UrlEncode(stationToken),
                HttpUtility.UrlEncode(stationName)
                ), UriKind.Relative);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A failed login check sends the user to MainPage instead of building the view model.
            if (await SessionHelper.EnsureUserLoggedIn(App.Model))
            {
                // The setup is queued on the UI dispatcher, so it runs after OnNavigatedTo has
                // returned.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    // An existing view model is kept when the page is revisited, but the token and
                    // name below are reapplied on every navigation that carries them.
                    if (this.ViewModel == null)
                    {
                        this.ViewModel = new AddVarietyViewModel(this, SessionManager.Instance, App.Model, ResultsList);
                    }
                    if (NavigationContext.QueryString.ContainsKey("token"))
                    {
                        (this.ViewModel as AddVarietyViewModel).StationToken = NavigationContext.QueryString["token"];
                    }
                    if (NavigationContext.QueryString.ContainsKey("name"))
                    {
                        (this.ViewModel as AddVarietyViewModel).StationName = NavigationContext.QueryString["name"];
                    }
                });
            }
            else
            {
                NavigateTo(MainPage.Path());
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Only Back navigation clears the images, since this page instance is then leaving the
            // back stack; forward navigation keeps them for a return visit.
            if (e.NavigationMode == NavigationMode.Back)
            {
                // memory cleanup. 
                var images = ResultsList.GetVisualDescendants().Where(c => c is Image);

                foreach (var item in images)
                {
                    var img = item as Image;
                    if (img != null)
                    {
                        var bi = img.Source as BitmapImage;
                        if (bi != null)
                        {
                            // Clearing UriSource as well as Source drops both references to the
                            // bitmap.
                            bi.UriSource = null;
                        }
                        img.Source = null;
                    }
                }
            }
        }

        private void CheckForEnterPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Hide the on screen keyboard
                Focus();
            }
        }
    }
}
