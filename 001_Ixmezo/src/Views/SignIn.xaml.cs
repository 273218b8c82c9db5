/*
 * Hosts the sign-in page: builds its URI with an optional deepLink query value, and on arrival
 * creates SignInViewModel with the page as its UI operations and any deep link. The work runs
 * later on the UI dispatcher, and a new (not back) navigation strips the whole back stack.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using Ixmezo.Resources;
using Ixmezo.Helpers;
using RalroZa.Helpers;
using RalroZa;

namespace Ixmezo.Views
{
    public partial class SignIn : IxmezoApplicationPage
    {
        public SignIn()
            : base(authRequired: true)
        {
            InitializeComponent();

            this.Loaded += (sender, args) => LittleWatson.CheckForPreviousException();
        }

        /// <summary>
        /// The deep link is inserted as given, so callers encode it: Path() gives
        /// "/Views/SignIn.xaml" and Path("x") gives "/Views/SignIn.xaml?deepLink=x".
        /// </summary>
        public static Uri Path(string deepLink = "")
        {
            return new Uri(
                string.Format("/Views/SignIn.xaml{0}", !string.IsNullOrEmpty(deepLink) ? "?deepLink=" + deepLink : string.Empty),
                UriKind.Relative);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Uri deepLink = null;

                    if (NavigationContext.QueryString.ContainsKey("deepLink"))
                    {
                        deepLink = new Uri(NavigationContext.QueryString["deepLink"], UriKind.Relative);
                    }

                    // Only the first arrival builds the view model; later arrivals keep it along
                    // with any unused deep link.
                    if (ViewModel == null)
                    {
                        ViewModel = new ViewModels.SignInViewModel(this, SessionManager.Instance, App.Model, deepLink);
                    }

                    if (e.NavigationMode == NavigationMode.New)
                    {
                        //Clear the journal entries so the page back button doesnt return to the sign in page.
                        JournalEntry entry = NavigationService.RemoveBackEntry();
                        // RemoveBackEntry returns null once the stack is empty, which ends the
                        // loop.
                        while (entry != null)
                        {
                            entry = NavigationService.RemoveBackEntry();
                        }
                    }
                });
        }
    }
}
