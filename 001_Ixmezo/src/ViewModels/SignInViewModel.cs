/*
 * Backs the sign-in form with bound username, password and error text, and with commands to sign
 * in, fill test credentials, or open the forgot-password or register page. Signing in checks the
 * fields locally, raises RunningOperationCount and calls CheckIPAddress, whose success lambda
 * calls the model's AuthUserLogin with UserLoginCallback. The count is lowered again either in
 * CheckIPAddress's third lambda or at the top of UserLoginCallback. A good login fills the
 * session, starts device association without waiting, and navigates to the constructor's deep
 * link, used only once, or else to the first-run lockscreen page.
 */
#region

using System;
using System.Windows.Input;
using RalroZa;
using RalroZa.Helpers;
using RalroZa.Models;
using Ixmezo.Views;
using Ixmezo.CommandBinding;
using RalroZa.Exceptions;
using Microsoft.Phone.Net.NetworkInformation;
using Windows.Phone.System.Analytics;

#endregion

namespace Ixmezo.ViewModels
{
    public class SignInViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// deepLink may be null; when set, it is the page opened after the first successful login
        /// instead of the first-run page.
        /// </summary>
        public SignInViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, Uri deepLink)
            : base(uiOperations, session, model)
        {
            this.signInCommand = new DelegateCommand(this.SignInAction);
            this.useTestCredentialCommand = new DelegateCommand(this.UseTestCredentialAction);
            this.forgotPasswordCommand = new DelegateCommand(this.ForgotPasswordAction);
            this.deepLink = deepLink;
        }

        #endregion

        #region related fields

        private ICommand signInCommand;
        private ICommand useTestCredentialCommand;
        private ICommand forgotPasswordCommand;
        private ICommand registerCommandField;

        private string errorMessage;
        private string usernameField;
        private string passwordField;
        /// <summary>
        /// Set to null in UserLoginCallback once used, so a second successful login on the same
        /// instance goes to the first-run page.
        /// </summary>
        private Uri deepLink;

        #endregion

        #region binded properties

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
            }
        }

        public string Username
        {
            get
            {
                return this.usernameField;
            }
            set
            {
                this.usernameField = value;
                this.OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
                this.OnPropertyChanged("Password");
            }
        }

        #endregion

        #region Commands

        public ICommand SignInCommand
        {
            get
            {
                return this.signInCommand;
            }
        }

        public ICommand UseTestCredentialCommand
        {
            get
            {
                return this.useTestCredentialCommand;
            }
        }

        public ICommand ForgotPasswordCommand
        {
            get
            {
                return this.forgotPasswordCommand;
            }
        }

        public ICommand RegisterCommand
        {
            get
            {
                // Created on first read and cached, so every later read returns the same command;
                // the command parameter is ignored.
                return this.registerCommandField ?? (this.registerCommandField = 
                    new DelegateCommand(param => 
                        NowNavigateTo(Views.Register.Path)));
            }
        }

        /// <summary>
        /// Performs the Use Test Credential action.
        /// </summary>
        /// <param name="p">The expects p to be a string containing a username and password separated by a ";".</param>
        internal void UseTestCredentialAction(object p)
        {
            // Null input, or text that does not split into exactly two parts, leaves both fields
            // unchanged. For example "user;pass" sets Username "user" and Password "pass", "user;"
            // sets an empty password, and "a;b;c" is ignored.
            if (p != null)
            {
                string[] testcred = p.ToString().Split(";".ToCharArray());
                if (testcred.Length == 2)
                {
                    this.Username = testcred[0];
                    this.Password = testcred[1];
                }
            }
        }

        internal void ForgotPasswordAction(object p)
        {
            this.UiOperations.NavigateTo(Views.ForgotPassword.Path);
        }
        /// <summary>
        /// Sign in action command is used by the submit button on the login form. 
        /// It validates the user and navigates to the home screen if the password is correct.
        /// </summary>
        /// <param name="p">The p.</param>
        internal void SignInAction(object p)
        {
            // Prevalidation always rewrites ErrorMessage, clearing it when both fields are filled,
            // and returns here before any count change or network call.
            if (!CanSuccessfullyPrevalidate())
                return;

            this.RunningOperationCount++;
            PerformAuthUserLogin(this.Username, this.Password, this.UserLoginCallback);
        }

        /// <summary>
        /// Performs the auth user login.
        /// Check IP address first prior to calling authUserLogin.
        /// </summary>
        internal void PerformAuthUserLogin(string username, string password, Action<Exception, UserLoginResponse> callback)
        {
            // The third lambda only undoes the count taken in SignInAction; callback is reached
            // only through the second lambda, so the third neither runs it nor sets ErrorMessage.
            this.CheckIPAddress(null,
                () =>
                {
                    this.Model.AuthUserLogin(username, password, callback);

                },
                () => { this.RunningOperationCount--; },
                retries: 2);
        }

        internal void UserLoginCallback(Exception ex, UserLoginResponse r)
        {
            // Lowered first so the busy state ends whatever the outcome.
            this.RunningOperationCount--;

            // A thrown exception goes to the common handler; a status other than exactly "ok" goes
            // to the code-specific messages and then the generic handler; only "ok" completes the
            // login.
            if (ex != null)
            {
                this.PerformCommonErrorHandling(ex);
            }
            else if (r.Status != "ok")
            {
                if (!this.HandleError(r))
                {
                    this.HandleGenericErrorResponses(r);
                }
            }
            else
            {
                // Login was successful save the device token and move on to the first run page
                this.Session.UserAuthToken = r.Result.UserAuthToken;
                this.Session.UserId = r.Result.UserId;
                this.Session.UserName = this.Username;
                // Without audio ads the timeout is Int32.MaxValue minutes, so in effect it is
                // never reached.
                this.Session.ListeningTimeoutMinutes = r.Result.HasAudioAds ? r.Result.ListeningTimeoutMinutes : Int32.MaxValue;
                SessionHelper.SetIsTrackingEnabled(r.Result.TrackingEnabled);
                
                // Association runs on its own: the navigation below does not wait for it, its
                // errors are ignored, and the device is marked associated for this username only
                // on status "ok".
                this.Model.AssociateDevice(HostInformation.PublisherHostId, (exc, resp) =>
                {
                    if (resp != null && resp.Status != null && resp.Status == "ok")
                    {
                        this.Session.SetDeviceAssociated(this.Username);
                    }
                });
                
                string deepLinkPath;

                if (this.deepLink != null)
                {
                    deepLinkPath = this.deepLink.OriginalString;
                    this.deepLink = null;

                    // This is a case-sensitive substring test, so any existing clearBackStack
                    // value is kept. For example "/Views/Page.xaml?id=1" becomes
                    // "/Views/Page.xaml?id=1&clearBackStack=true".
                    if (!deepLinkPath.Contains("clearBackStack"))
                    {
                        deepLinkPath += "&clearBackStack=true";
                    }

                    this.UiOperations.NavigateTo(new Uri(deepLinkPath, UriKind.Relative));
                }
                else
                {
                    this.UiOperations.NavigateTo(Views.FirstRunLockscreen.Path);
                }
            }
        }

        /// <summary>
        /// Handles any error thrown by authUserLoginm
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>true is handled.</returns>
        private bool HandleError(UserLoginResponse response)
        {
            // Returns true only for the four codes below, each setting a resource message; any
            // other code returns false and leaves ErrorMessage unchanged for the generic handler.
            bool handled = false;
            switch (response.Code)
            {
                case ErrorCode.InvalidLogin:
                    this.ErrorMessage = Ixmezo.Resources.AppResources.Error_1002;
                    handled = true;
                    break;
                case ErrorCode.UserNotActive:
                    this.ErrorMessage = Ixmezo.Resources.AppResources.Error_1003;
                    handled = true;
                    break;
                case ErrorCode.InvalidUsername:
                    this.ErrorMessage = Ixmezo.Resources.AppResources.Error_1011;
                    handled = true;
                    break;
                case ErrorCode.InvalidPassword:
                    // A rejected password shows the same message as a blank one.
                    this.ErrorMessage = Ixmezo.Resources.AppResources.Error_1012_Blank;
                    handled = true;
                    break;
                default:
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Checks to see if we can go ahead with using this username and password combination.
        /// </summary>
        /// <returns>true if we can proceed with the username and password.</returns>
        private bool CanSuccessfullyPrevalidate()
        {
            // Username is checked first, so when both are blank only the username message shows.
            // An empty message means valid and also clears an earlier error.
            string message = string.Empty;
            if (string.IsNullOrWhiteSpace(this.Username))
            {
                message = Ixmezo.Resources.AppResources.Error_1011;
            }
            else if (string.IsNullOrWhiteSpace(this.Password))
            {
                message = Ixmezo.Resources.AppResources.Error_1012_Blank;
            }

            this.ErrorMessage = message;

            return string.IsNullOrWhiteSpace(message);
        }

        #endregion
    }
}
