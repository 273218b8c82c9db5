/*
 * First-run page about the lock screen. On each arrival it empties the back stack and sets a
 * FirstRunLockscreenViewModel as DataContext if none exists. It goes straight to MainPage when
 * that view model reports that the app is already the lock screen provider.
 */
using Microsoft.Phone.Controls;
using RalroZa.Helpers;
using System;
using System.Windows;
using System.Windows.Navigation;
using Ixmezo.ViewModels;

namespace Ixmezo.Views
{
    public partial class FirstRunLockscreen : IxmezoApplicationPage
    {
        public FirstRunLockscreen()
            : base(true)
        {
            InitializeComponent();
        }

        public static Uri Path
        {
            get
            {
                return new Uri("/Views/FirstRunLockscreen.xaml", UriKind.Relative);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // RemoveBackEntry returns null once the stack is empty, which ends the loop; after
            // that, Back cannot return to earlier pages.
            JournalEntry entry = NavigationService.RemoveBackEntry();
            while (entry != null)
            {
                entry = NavigationService.RemoveBackEntry();
            }

            if (DataContext == null)
            {
                DataContext = new FirstRunLockscreenViewModel(this, SessionManager.Instance, App.Model);
            }

            if ((DataContext as FirstRunLockscreenViewModel).IsLockScreenProvider)
            {
                NavigateTo(MainPage.Path());
            }
        }
    }
}
