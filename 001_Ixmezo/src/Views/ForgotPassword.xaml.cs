/*
 * Page for password recovery; on navigation it creates a ForgotPasswordViewModel on the UI
 * dispatcher, once per page instance.
 */
using RalroZa.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Ixmezo.ViewModels;

namespace Ixmezo.Views
{
    public partial class ForgotPassword : IxmezoApplicationPage
    {
        public ForgotPassword(): base(true)
        {
            InitializeComponent();
        }

        public static Uri Path
        {
            get
            {
                return new Uri("/Views/ForgotPassword.xaml", UriKind.Relative);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Unlike the Search, Genre and AddVariety pages, no SessionHelper login check runs
            // first, so the view model is built even without a logged-in session.
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(
            delegate
            {
                if (this.ViewModel == null)
                {
                    this.ViewModel = new ForgotPasswordViewModel(this, SessionManager.Instance, App.Model);
                }
            });
        }
    }
}
