using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.LockScreen;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using RalroZa.Helpers;
using RalroZa.Models;
using Windows.Phone.System.Analytics;

namespace Ixmezo.Tests.App
{
    /// <summary>
    /// Drives the app as the phone does: the phone host's launch, the UI thread, the frame, and what the
    /// stand-in shows the user. Each test starts the app and closes it at its end.
    /// </summary>
    internal static class AppDriver
    {
        static AppDriver()
        {
            RadioService.Server.EnsureRunning();
        }

        /// <summary>
        /// Launches the app as the phone host does, at the page given (a path with its query) or at the
        /// manifest's default page; behind the licence check unless told otherwise (only tests set it).
        /// </summary>
        public static void Start(string page = null, bool behindLicenceCheck = true, Action<Page> shown = null)
        {
            Terminate();
            typeof(ViewModelBase).GetField("networkAddressOk", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, behindLicenceCheck);
            Ui(() =>
            {
                // What a new process of the app starts with.
                Ixmezo.App.MainVm = null;
                Ixmezo.App.AllStationsVm = null;
                Ixmezo.App.MainPageVisited = false;
                Ixmezo.App.Cache.Clear();
                Dispatcher.UnhandledException = null;
                lock (MessageBox.Shown)
                {
                    MessageBox.Shown.Clear();
                }

                EmailComposeTask.Shown.Clear();
                SmsComposeTask.Shown.Clear();
                ShareLinkTask.Shown.Clear();
                WebBrowserTask.Shown.Clear();
                MarketplaceSearchTask.Shown.Clear();
            });
            if (shown != null)
            {
                // a look on the UI thread that queues itself again until the launch has made the new App, so that it
                // runs before the first page shows: each page shown, before its OnNavigatedTo
                PhoneApplicationFrame old = Ui(() => Ixmezo.App.RootFrame);
                Action hook = null;
                hook = () =>
                {
                    if (Ixmezo.App.RootFrame == old)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(hook);
                    }
                    else
                    {
                        Ixmezo.App.RootFrame.Navigated += (sender, e) => shown((Page)e.Content);
                    }
                };
                Deployment.Current.Dispatcher.BeginInvoke(hook);
            }

            PhoneHost.Program.Launch(page);
            Settle();
        }

        /// <summary>A fresh account signed in through the client's code, the device associated as the sign-in page leaves it.</summary>
        public static string SignIn()
        {
            string email = RadioClient.SignIn();
            RadioClient.Ok<BaseResponse>(cb => RadioClient.Model.AssociateDevice(HostInformation.PublisherHostId, cb));
            SessionManager.Instance.SetDeviceAssociated(email);
            return email;
        }

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public static T Ui<T>(Func<T> action)
        {
            return UiThread.Run(action);
        }

        public static void Ui(Action action)
        {
            UiThread.Run(() => { action(); return true; });
        }

        /// <summary>Waits until the dispatcher has run what was queued on it so far.</summary>
        public static void Settle()
        {
            Ui(() => { });
        }

        /// <summary>Waits until the frame shows a page of the type, and what the dispatcher queued with it has run.</summary>
        public static T WaitForPage<T>(int seconds = 30) where T : Page
        {
            T page = null;
            Phone.WaitFor(() => (page = Ui(() => Ixmezo.App.RootFrame.Content as T)) != null, "the page " + typeof(T).Name, seconds);
            Settle();
            return page;
        }

        /// <summary>Opens the page within the running app, as a link the user taps does.</summary>
        public static T Open<T>(string path) where T : Page
        {
            Ui(() => Ixmezo.App.RootFrame.Navigate(new Uri(path, UriKind.Relative)));
            return WaitForPage<T>();
        }

        /// <summary>A named element of the page, the field that the XAML compiler made for it.</summary>
        public static T Named<T>(Page page, string name)
        {
            return (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        /// <summary>The message boxes shown since the start, as "caption: text".</summary>
        public static List<string> Messages
        {
            get
            {
                lock (MessageBox.Shown)
                {
                    return new List<string>(MessageBox.Shown);
                }
            }
        }

        public static bool IsClosed
        {
            get { return Ui(() => Application.Current.IsTerminated); }
        }

        /// <summary>A test's end: the app closed, and the phone back as a fresh one (see Phone.Reset).</summary>
        public static void Close()
        {
            Terminate();
            Phone.Reset();
        }

        /// <summary>Ends the app's process (what a test or a failed test left open); background audio goes on.</summary>
        private static void Terminate()
        {
            Ui(() =>
            {
                if (Ixmezo.App.RootFrame != null && !Application.Current.IsTerminated)
                {
                    Application.Current.Terminate();
                }

                // The process ends: the now-playing page's view model (its timers, its player events) with it.
                FieldInfo nowPlaying = typeof(Ixmezo.Views.NowPlaying).GetField("nowPlayViewModel", BindingFlags.NonPublic | BindingFlags.Static);
                var vm = (NowPlayingViewModel)nowPlaying.GetValue(null);
                if (vm != null)
                {
                    vm.Unload();
                    nowPlaying.SetValue(null, null);
                }
            });
        }
    }
}
