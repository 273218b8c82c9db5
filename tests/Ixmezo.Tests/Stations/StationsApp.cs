using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Microsoft.AppStudio.Phone;
using Microsoft.Phone.BackgroundAudio;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    /// <summary>What the station and search tests add to AppDriver: a fresh listener's app at a page, and waits on what it shows.</summary>
    internal static class StationsApp
    {
        /// <summary>A new listener signed in.</summary>
        public static void SignIn()
        {
            AppDriver.SignIn();
            // the service counts its listeners from one again in each run: a listener's stations played are new
            IsolatedStorageService.Instance.DeleteFile(SessionHelper.UserId + "_RecentStations");
        }

        /// <summary>Records the station as played, as NowPlaying does: the station as the service gives it, among the recent ones.</summary>
        public static Station Played(Station station)
        {
            Station played = RadioClient.Ok<Station>(cb => RadioClient.Model.StationGetStation(station.StationToken, cb));
            RadioClient.Ok(cb => RadioClient.Model.UserAddRecentStation(SessionHelper.UserId, played, cb));
            return played;
        }

        /// <summary>The app launched at the page, with its view model.</summary>
        public static TVm Start<TVm>(string page) where TVm : class
        {
            AppDriver.Start(page);
            return Until(() => Vm<TVm>(), "a " + typeof(TVm).Name + " at " + page);
        }

        /// <summary>Navigates as a link does and waits for the page with its view model.</summary>
        public static TVm Go<TVm>(string page) where TVm : class
        {
            AppDriver.Ui(() => Ixmezo.App.RootFrame.Navigate(new Uri(page, UriKind.Relative)));
            return Until(() => Vm<TVm>(), "a " + typeof(TVm).Name + " at " + page);
        }

        /// <summary>Runs a command of the page's user on the UI thread.</summary>
        public static void Run(Func<System.Windows.Input.ICommand> command)
        {
            AppDriver.Ui(() => command().Execute(null));
        }

        /// <summary>Waits for the named page to show and answers its query.</summary>
        public static IDictionary<string, string> Shown(string page)
        {
            return Until(() => Ixmezo.App.RootFrame.Content != null && Ixmezo.App.RootFrame.Content.GetType().Name == page
                ? ((Page)Ixmezo.App.RootFrame.Content).NavigationContext.QueryString : null, "the page " + page);
        }

        /// <summary>Waits for NowPlaying to show and play its station (its work done), and answers its query.</summary>
        public static IDictionary<string, string> NowPlaying()
        {
            IDictionary<string, string> query = Shown("NowPlaying");
            Phone.WaitFor(() => SessionHelper.ReadNowPlayingStationId() == query["stationToken"] && Phone.Player.PlayerState == PlayState.Playing, "the station playing");
            return query;
        }

        /// <summary>Ends play and the app, once a station NowPlaying opened plays.</summary>
        public static void Stop()
        {
            if (AppDriver.Ui(() => Ixmezo.App.RootFrame != null && Ixmezo.App.RootFrame.Content is Ixmezo.Views.NowPlaying))
            {
                NowPlaying();
            }

            AppDriver.Close();
            Assert.Null(System.Windows.Threading.Dispatcher.UnhandledException);
        }

        public static TVm Vm<TVm>() where TVm : class
        {
            var page = Ixmezo.App.RootFrame.Content as Ixmezo.Views.IxmezoApplicationPage;
            return page == null ? null : page.ViewModel as TVm;
        }

        /// <summary>Waits, looking on the UI thread, until the list shown is the one expected.</summary>
        public static void Expect(string[] expected, Func<string[]> shown)
        {
            string[] last = null;
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(30) && !expected.SequenceEqual(last = AppDriver.Ui(shown) ?? new string[0]))
            {
                Thread.Sleep(50);
            }

            Assert.Equal(expected, last);
        }

        /// <summary>Waits, looking on the UI thread, until the value is there (not null, not false).</summary>
        public static T Until<T>(Func<T> value, string what, int seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                T v = AppDriver.Ui(value);
                if (v != null && !(v is bool && !(bool)(object)v))
                {
                    return v;
                }

                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "Waited in vain for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
