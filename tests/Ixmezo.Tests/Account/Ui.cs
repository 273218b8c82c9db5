using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixmezo.ViewModels;
using Xunit;

namespace Ixmezo.Tests.Account
{
    /// <summary>The phone and its user: the app started behind the licence check, pages opened, taps run on the UI thread.</summary>
    internal static class Ui
    {
        public static void Start()
        {
            RadioService.Server.EnsureRunning();
            typeof(ViewModelBase).GetField("networkAddressOk", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Run(() => new Ixmezo.App());
            lock (MessageBox.Shown)
            {
                MessageBox.Shown.Clear();
            }
        }

        public static void End()
        {
            Run(() => Application.Current.Terminate());
        }

        public static Page Page
        {
            get { return (Page)Ixmezo.App.RootFrame.Content; }
        }

        /// <summary>Opens the page and waits until it shows, with its view model when it has one.</summary>
        public static TViewModel Open<TViewModel>(string path)
        {
            Run(() => Ixmezo.App.RootFrame.Navigate(new Uri(path, UriKind.Relative)));
            return Shown<TViewModel>(path.Split('?')[0]);
        }

        /// <summary>Waits until the page at the path shows with a view model of the type.</summary>
        public static TViewModel Shown<TViewModel>(string path)
        {
            string name = path.Split('/').Last().Replace(".xaml", string.Empty);
            WaitFor(() => Page.GetType().Name == name && Page.DataContext is TViewModel, name);
            return (TViewModel)Page.DataContext;
        }

        public static bool Shows(string name)
        {
            return Page.GetType().Name == name;
        }

        /// <summary>A named element of the page, as the XAML compiler made it.</summary>
        public static T Named<T>(Page page, string name)
        {
            return (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        /// <summary>Runs on the UI thread and waits for what it started there to finish.</summary>
        public static T Run<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() => done.SetResult(action()));
            T result = done.Task.WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
            Idle();
            return result;
        }

        public static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (!Run(condition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "Waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        public static bool Showed(string message)
        {
            lock (MessageBox.Shown)
            {
                return MessageBox.Shown.Any(m => m.EndsWith(": " + message, StringComparison.Ordinal));
            }
        }

        private static void Idle()
        {
            var done = new TaskCompletionSource<bool>();
            Deployment.Current.Dispatcher.BeginInvoke(() => done.SetResult(true));
            done.Task.Wait(TimeSpan.FromSeconds(20));
        }
    }
}
