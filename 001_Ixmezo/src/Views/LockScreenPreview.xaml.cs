/*
 * Lock screen preview page: it creates its LockScreenPreviewViewModel on the first arrival and
 * calls Refresh on every arrival, including returns by Back.
 */
using RalroZa.Helpers;
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Ixmezo.ViewModels;
using Ixmezo.Helpers;

namespace Ixmezo.Views
{
    public partial class LockScreenPreview : IxmezoApplicationPage
    {
        public LockScreenPreview()
            : base(true)
        {
            InitializeComponent();
            // LittleWatson.CheckForPreviousException runs each time the page's Loaded event fires,
            // not only once after construction.
            Loaded += (sender, args) => LittleWatson.CheckForPreviousException();
        }

        public static Uri Path
        {
            get
            {
                return new Uri("/Views/LockScreenPreview.xaml", UriKind.Relative);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (ViewModel == null)
            {
                ViewModel = new LockScreenPreviewViewModel(this, SessionManager.Instance, App.Model);
            }
            if (ViewModel != null)
            {
                (ViewModel as LockScreenPreviewViewModel).Refresh();
            }
        }
    }
}
