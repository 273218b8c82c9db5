// Stand-in for the phone's Microsoft.Phone.Controls.PhoneApplicationFrame. It navigates as the phone does,
// one navigation at a time on the UI dispatcher: the URI goes through the UriMapper; the page class is found
// from the .xaml path (/Views/MainPage.xaml is the app's class Views.MainPage under its root namespace) and
// constructed; NavigationContext.QueryString holds the decoded query; the old page gets OnNavigatingFrom
// (which may cancel) and OnNavigatedFrom, the new one OnNavigatedTo and then Loaded. Pages left forward stay
// alive in the back stack, and going back shows the same page again. The back key goes to the page first,
// and with an empty back stack it closes the app. Navigated tells of each page shown. Leaving the app is a
// navigation to app://external/; coming back after the app was tombstoned shows a new page of the same kind
// with the State the phone kept for it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();

        private readonly NavigationService navigationService;

        private Uri currentSource;

        public PhoneApplicationFrame()
        {
            this.navigationService = new NavigationService(this);
        }

        /// <summary>Raised when a page has become the content, before its OnNavigatedTo.</summary>
        public event NavigatedEventHandler Navigated;

        public UriMapperBase UriMapper { get; set; }

        /// <summary>The pages to go back to, the latest first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(this.backStack).ToList(); }
        }

        public bool CanGoBack
        {
            get { return this.backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            this.Dispatcher.BeginInvoke(() => this.Show(source, NavigationMode.New));
            return true;
        }

        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }

            this.Dispatcher.BeginInvoke(() => this.Show(null, NavigationMode.Back));
        }

        /// <summary>Removes the latest back entry; null when there is none.</summary>
        public JournalEntry RemoveBackEntry()
        {
            if (this.backStack.Count == 0)
            {
                return null;
            }

            JournalEntry entry = this.backStack[this.backStack.Count - 1];
            this.backStack.RemoveAt(this.backStack.Count - 1);
            return entry;
        }

        /// <summary>The hardware back key: the page may cancel it; else the frame goes back, or the app closes.</summary>
        public void PressBackKey()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                var page = this.Content as PhoneApplicationPage;
                var args = new CancelEventArgs();
                if (page != null)
                {
                    page.OnBackKeyPress(args);
                }

                if (!args.Cancel)
                {
                    if (this.CanGoBack)
                    {
                        this.Show(null, NavigationMode.Back);
                    }
                    else
                    {
                        Application.Current.Terminate();
                    }
                }
            });
        }

        private void Show(Uri source, NavigationMode mode)
        {
            if (mode == NavigationMode.Back && !this.CanGoBack)
            {
                return;
            }

            Uri target = mode == NavigationMode.Back ? this.backStack[this.backStack.Count - 1].Source
                : this.UriMapper != null ? this.UriMapper.MapUri(source) : source;
            var oldPage = this.Content as Page;
            if (oldPage != null)
            {
                var leaving = new NavigatingCancelEventArgs(target);
                oldPage.OnNavigatingFrom(leaving);
                if (leaving.Cancel)
                {
                    return;
                }
            }

            Page page;
            if (mode == NavigationMode.Back)
            {
                page = this.RemoveBackEntry().Page;
            }
            else
            {
                page = (Page)Activator.CreateInstance(FindPageType(target));
                page.NavigationService = this.navigationService;
                page.NavigationContext = new NavigationContext(target);
            }

            if (oldPage != null)
            {
                oldPage.OnNavigatedFrom(new NavigationEventArgs(page, target, mode, true));
                if (mode == NavigationMode.New)
                {
                    this.backStack.Add(new JournalEntry(this.currentSource, oldPage));
                }
            }

            this.currentSource = target;
            this.Arrive(page, mode, true);
        }

        /// <summary>The user leaves the app (Start key, a task): the page is left for app://external/.</summary>
        public void Deactivate()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                var page = (Page)this.Content;
                var external = new Uri("app://external/");
                page.OnNavigatingFrom(new NavigatingCancelEventArgs(external));
                page.OnNavigatedFrom(new NavigationEventArgs(null, external, NavigationMode.New, false));
            });
        }

        /// <summary>The user comes back; a tombstoned app has lost its page, and gets a new one with the old one's State.</summary>
        public void Activate(bool tombstoned)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                var page = (PhoneApplicationPage)this.Content;
                if (tombstoned)
                {
                    var lost = page;
                    page = (PhoneApplicationPage)Activator.CreateInstance(lost.GetType());
                    page.NavigationService = this.navigationService;
                    page.NavigationContext = lost.NavigationContext;
                    foreach (var entry in lost.State)
                    {
                        page.State.Add(entry);
                    }
                }

                this.Arrive(page, NavigationMode.Back, false);
            });
        }

        private void Arrive(Page page, NavigationMode mode, bool initiator)
        {
            this.Content = page;
            Console.WriteLine("[page] " + this.currentSource);
            var arrived = new NavigationEventArgs(page, this.currentSource, mode, initiator);
            if (this.Navigated != null)
            {
                this.Navigated(this, arrived);
            }

            // Loaded comes first after the navigation, before what OnNavigatedTo hands to the dispatcher.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (this.Content == page)
                {
                    page.RaiseLoaded();
                }
            });
            page.OnNavigatedTo(arrived);
        }

        private static Type FindPageType(Uri uri)
        {
            string path = uri.OriginalString.Split('?')[0];
            if (!path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("No page at " + uri.OriginalString);
            }

            string name = "." + path.Substring(0, path.Length - ".xaml".Length).Trim('/').Replace('/', '.');
            Type type = Application.Current.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && ("." + t.FullName).EndsWith(name, StringComparison.Ordinal));
            if (type == null)
            {
                throw new ArgumentException("No page at " + uri.OriginalString);
            }

            return type;
        }
    }
}
