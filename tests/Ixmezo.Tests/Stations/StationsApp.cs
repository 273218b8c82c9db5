using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Xunit;

namespace Ixmezo.Tests.Stations
{
    /// <summary>The app as the phone runs it, behind the licence check, with a fresh listener signed in.</summary>
    internal static class StationsApp
    {
        public static void Start()
        {
            RadioService.Server.EnsureRunning();
            typeof(ViewModelBase).GetField("networkAddressOk", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.AgentType = typeof(Ixmezo.PlaybackAgent.AudioPlayer);
            RadioClient.SignIn();
            // the service counts its listeners from one again in each run: a listener's stations played are new
            Microsoft.AppStudio.Phone.IsolatedStorageService.Instance.DeleteFile(RalroZa.Helpers.SessionHelper.UserId + "_RecentStations");
            Ixmezo.App.MainVm = null;
            Ixmezo.App.AllStationsVm = null;
            Ixmezo.App.Cache.Clear();
            On(() => new Ixmezo.App());
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static T On<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
        }

        /// <summary>Navigates and waits for the page of that type to show with its view model.</summary>
        public static TVm Go<TVm>(string path) where TVm : class
        {
            On(() => Ixmezo.App.RootFrame.Navigate(new Uri(path, UriKind.Relative)));
            return Until(() => Vm<TVm>(), "a " + typeof(TVm).Name + " at " + path);
        }

        /// <summary>Waits for the named page to show and answers its query.</summary>
        public static IDictionary<string, string> Shown(string page)
        {
            return Until(() => Ixmezo.App.RootFrame.Content != null && Ixmezo.App.RootFrame.Content.GetType().Name == page
                ? ((Page)Ixmezo.App.RootFrame.Content).NavigationContext.QueryString : null, "the page " + page);
        }

        /// <summary>Ends play and the app, as the user leaving it does.</summary>
        public static void Stop()
        {
            Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Close();
            On(() => { Application.Current.Terminate(); return true; });
            Assert.Null(System.Windows.Threading.Dispatcher.UnhandledException);
        }

        public static TVm Vm<TVm>() where TVm : class
        {
            var page = Ixmezo.App.RootFrame.Content as Ixmezo.Views.IxmezoApplicationPage;
            return page == null ? null : page.ViewModel as TVm;
        }

        /// <summary>Waits, looking on the UI thread, until the value is there (not null, not false).</summary>
        public static T Until<T>(Func<T> value, string what, int seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                T v = On(value);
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
