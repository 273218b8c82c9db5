/*
 * Shows the details of one track. Path packs seven values into the page's query string. On arrival
 * the page awaits a login check and sends a signed-out user to the main page. Otherwise, on the UI
 * dispatcher, it reads each value back, defaulting to an empty string, and builds
 * TrackInformationViewModel with them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Xna.Framework.Media;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using RalroZa;

namespace Ixmezo.Views
{
    public partial class TrackInformation : IxmezoApplicationPage
    {
        /// <summary>
        /// Every value except trackToken is URL-encoded, so a name containing &amp; or = cannot
        /// split the query; trackToken is inserted as given and defaults to "-1", so it must
        /// already be safe in a query.
        /// </summary>
        public static Uri Path(string trackToken = "-1", string trackName = "", string artist = "",
            string album = "", string albumArt = "", string stationName = "", string backgroundArtwork = "")
        {
            var path = string.Format("/Views/TrackInformation.xaml?trackToken={0}&trackName={1}&artist={2}&album={3}&albumArt={4}&stationName={5}&backgroundArtwork={6}",
                trackToken,
                HttpUtility.UrlEncode(trackName),
                HttpUtility.UrlEncode(artist),
                HttpUtility.UrlEncode(album),
                HttpUtility.UrlEncode(albumArt),
                HttpUtility.UrlEncode(stationName),
                HttpUtility.UrlEncode(backgroundArtwork)
                );

           return new Uri(path, UriKind.Relative);
        }

        public TrackInformation()
            : base(authRequired: true)
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The view model is created only after this login check succeeds.
            if (!await RalroZa.Helpers.SessionHelper.EnsureUserLoggedIn(App.Model))
            {
                this.NavigateTo(MainPage.Path());
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // A return visit keeps the existing view model and ignores the query string. A
                    // missing key gives an empty string, unlike Path's default trackToken of "-1".
                    if (this.ViewModel == null)
                    {
                        var trackToken = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("trackToken"))
                        {
                            trackToken = this.NavigationContext.QueryString["trackToken"];
                        }
                        var trackName = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("trackName"))
                        {
                            trackName = this.NavigationContext.QueryString["trackName"];
                        }
                        var artist = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("artist"))
                        {
                            artist = this.NavigationContext.QueryString["artist"];
                        }
                        var album = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("album"))
                        {
                            album = this.NavigationContext.QueryString["album"];
                        }
                        var albumArt = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("albumArt"))
                        {
                            albumArt = this.NavigationContext.QueryString["albumArt"];
                        }
                        var stationName = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("stationName"))
                        {
                            stationName = this.NavigationContext.QueryString["stationName"];
                        }
                        var backgroundArtwork = string.Empty;
                        if (this.NavigationContext.QueryString.ContainsKey("backgroundArtwork"))
                        {
                            backgroundArtwork = this.NavigationContext.QueryString["backgroundArtwork"];
                        }
                        // QueryString has already decoded the values.
                        this.ViewModel = new TrackInformationViewModel(this, SessionManager.Instance, App.Model, 
                            trackToken, trackName, artist, 
                            album, albumArt,
                            stationName,backgroundArtwork);
                    }
                });
            }
        }
    }
}
