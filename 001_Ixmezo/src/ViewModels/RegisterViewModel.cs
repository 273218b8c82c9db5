/*
 * Backs a sign-up form: each input property stores its text, clears its highlight and notifies
 * listeners under the name RegisterEnabled when the text really changes. RegisterAction calls
 * HideSip and runs CanSuccessfullyPrevalidate. If that passes, it disables the command, counts a
 * running operation and hands a UserCreateUser call to CheckIPAddress. UserRegistrationCallback,
 * the default completion, re-enables registration and maps known server error codes to messages
 * and highlights through HandleError. On success it fills the session and navigates on. The
 * cancelled flag is shared by RegisterAction, Cancel and the callback, so a cancelled request
 * still reaches the callback but only updates the counter and button state.
 */
using Ixmezo.CommandBinding;
using Ixmezo.Resources;
using Ixmezo.Views;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using System;
using System.Linq;
using System.Windows;
using Windows.Phone.System.Analytics;

namespace Ixmezo.ViewModels
{
    public class RegisterViewModel : ViewModelBase
    {
        public RegisterViewModel(IUiOperations uiOperations, RalroZa.Helpers.ISessionManager session, IIxmezoModel model) : base(uiOperations, session, model)
        {
            EmailOptIn = true;
            AgreeToTerms = false;
            // Setting CanRegister here also builds RegisterCommand through its getter, because the
            // setter calls RaiseCanExecuteChanged on it; opt-in starts checked and terms
            // unchecked.
            CanRegister = true;
            EmailHighlight = false;
            PasswordHighlight = false;
            ZipCodeHighlight = false;
            BirthYearHighlight = false;
        }

        public Uri TermsUri
        {
            // A new Uri is built on each read; UriKind.Absolute makes the constructor throw if the
            // resource text is not an absolute URI.
            get { return new Uri(AppResources.LegalTermsUri, UriKind.Absolute); }
        }

        public Uri PrivacyUri
        {
            get { return new Uri(AppResources.PrivacyPolicyUri, UriKind.Absolute); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                // Only a real change clears the highlight, so re-assigning the same text leaves a
                // validation highlight visible.
                if (email != value)
                {
                    email = value;
                    this.OnPropertyChanged("Email");

                    //Update state
                    this.EmailHighlight = false;
                    this.OnPropertyChanged("RegisterEnabled");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                // Same pattern as Email: a real change clears the password highlight and
                // re-notifies RegisterEnabled.
                if (password != value)
                {
                    password = value;
                    this.OnPropertyChanged("Password");

                    //Update state
                    this.PasswordHighlight = false;
                    this.OnPropertyChanged("RegisterEnabled");
                }
            }
        }

        public string ZipCode
        {
            get { return zipCode; }
            set
            {
                // Same pattern as Email, for the zip code highlight.
                if (zipCode != value)
                {
                    zipCode = value;
                    this.OnPropertyChanged("ZipCode");

                    //Update state
                    this.ZipCodeHighlight = false;
                    this.OnPropertyChanged("RegisterEnabled");
                }
            }
        }

        public string BirthYear
        {
            get { return birthYear; }
            set
            {
                // Same pattern as Email; the text is kept as entered and parsed only in
                // RegisterAction.
                if (birthYear != value)
                {
                    birthYear = value;
                    this.OnPropertyChanged("BirthYear");

                    //Update state
                    this.BirthYearHighlight = false;
                    this.OnPropertyChanged("RegisterEnabled");
                }
            }
        }


        public string Gender
        {
            get
            {
                // IsMale and IsFemale are independent flags, so male wins if both are set; neither
                // set gives "unspecified", which prevalidation rejects before any server call.
                if (genderIsMale) return "male";
                if (genderIsFemale) return "female";
                return "unspecified";
            }
        }

        // True iff the field is highlighted.
        public bool EmailHighlight
        {
            get { return emailHighlightField; }
            set
            {
                // There is no equality check, so every assignment raises a change, including the
                // repeated resets in CanSuccessfullyPrevalidate and HandleError.
                emailHighlightField = value;
                OnPropertyChanged("EmailHighlight");
            }
        }

        public bool PasswordHighlight
        {
            get { return passwordHighlightField; }
            set
            {
                passwordHighlightField = value;
                OnPropertyChanged("PasswordHighlight");
            }
        }

        public bool ZipCodeHighlight
        {
            get { return zipCodeHighlightField; }
            set
            {
                zipCodeHighlightField = value;
                OnPropertyChanged("ZipCodeHighlight");
            }
        }

        public bool BirthYearHighlight
        {
            get { return birthYearHighlightField; }
            set
            {
                birthYearHighlightField = value;
                OnPropertyChanged("BirthYearHighlight");
            }
        }

        public bool IsMale
        {
            get { return genderIsMale; }
            set
            {
                // Gender is derived from both flags, so its change is raised too; setting IsMale
                // does not clear IsFemale.
                genderIsMale = value;
                OnPropertyChanged("IsMale");
                OnPropertyChanged("Gender");
            }
        }

        public bool IsFemale
        {
            get { return genderIsFemale; }
            set
            {
                genderIsFemale = value;
                OnPropertyChanged("IsFemale");
                OnPropertyChanged("Gender");
            }
        }

        public bool? EmailOptIn
        {
            get { return emailOptIn; }
            set
            {
                // Null is allowed here; RegisterAction sends a null opt-in as false.
                emailOptIn = value;
                this.OnPropertyChanged("EmailOptIn");
                this.OnPropertyChanged("RegisterEnabled");
            }
        }

        public bool? AgreeToTerms
        {
            get { return agreeToTerms; }
            set
            {
                // Only an explicit false blocks prevalidation; a null value passes the
                // AgreeToTerms == false check.
                agreeToTerms = value;
                this.OnPropertyChanged("AgreeToTerms");
                this.OnPropertyChanged("RegisterEnabled");
            }
        }

        public DelegateCommand RegisterCommand
        {
            get
            {
                // Built once on first read; the method group RegisterAction binds to the
                // one-argument overload, and RegisterEnabled becomes the can-execute check.
                if (registerCommand == null)
                {
                    registerCommand = new DelegateCommand(RegisterAction, RegisterEnabled);
                }
                return registerCommand;
            }
        }

        public bool CanRegister
        {
            get
            {
                return canRegisterField;
            }
            set
            {
                canRegisterField = value;
                OnPropertyChanged("CanRegister");
                // Goes through the RegisterCommand getter, so the command exists before it is told
                // to re-query RegisterEnabled.
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }

        public bool RegisterEnabled(object ignored)
        {
            // The argument is ignored and only CanRegister decides, so typing into fields does not
            // enable or disable the command.
            return CanRegister;
        }

        public void RegisterAction(object notUsed)
        {
            // The path taken by RegisterCommand, completing through UserRegistrationCallback; the
            // two-argument overload lets a caller supply another completion.
            RegisterAction(notUsed, UserRegistrationCallback);
        }

        public void RegisterAction(object notUsed, Action<Exception, UserCreateUserResponse> callback)
        {
            HideSip();

            // On failure the message and highlights are already set, and the counter and
            // CanRegister stay as they were.
            if (!CanSuccessfullyPrevalidate()) return;

            // The counter and CanRegister are undone either by the failure delegate below or by
            // the callback; cancelled is reset so an earlier Cancel does not swallow this attempt.
            RunningOperationCount++;
            CanRegister = false;
            cancelled = false;

            int userBirthYear;
            // Prevalidation only checks for four characters, so text such as "19x4" reaches this
            // point and falls back to the year after the current UTC year.
            if (!int.TryParse(BirthYear, out userBirthYear))
            {
                userBirthYear = DateTime.UtcNow.AddYears(1).Year;
            }

            // The second delegate starts the server request with the chosen callback; the third
            // undoes the counter and CanRegister and marks the attempt cancelled when the check
            // fails.
            CheckIPAddress(
                null,
                () => Model.UserCreateUser(Email, Password, ZipCode, userBirthYear, Gender, EmailOptIn ?? false, callback),
                () =>
                {
                    //Failure to verify, so restore UI to previous state
                    RunningOperationCount--;
                    CanRegister = true;
                    cancelled = true;
                },
                2);
        }

        public void Cancel()
        {
            // Does not stop the request; it only makes UserRegistrationCallback return after
            // restoring the button, so no message, session change or navigation follows.
            cancelled = true;
        }

        internal void UserRegistrationCallback(Exception ex, UserCreateUserResponse r)
        {
            // Balances the increment in RegisterAction; it comes before the cancelled check, so
            // cancelled attempts are counted down as well.
            RunningOperationCount--;

            // Whether the call succeeds, fails or was cancelled, allow the user to try again.
            Deployment.Current.Dispatcher.BeginInvoke(() => { CanRegister = true; });

            // Must stay after the counter and CanRegister updates above, or a cancelled attempt
            // would leave the form locked.
            if (cancelled)
            {
                return;
            }

            // Only ServerResponseException carries a server error code for HandleError; codes it
            // does not map fall through to the common handling, as do all other exceptions.
            if (ex != null && ex is ServerResponseException)
            {
                var response = (ex as ServerResponseException).Response;

                Deployment.Current.Dispatcher.BeginInvoke(() => { CanRegister = true; });

                // If the server responded with an error, try to handle it.
                if (!HandleError(response))
                {
                    // Otherwise, delegate error handling to super.
                    PerformCommonErrorHandling(ex);
                }
            }
            else if (ex != null)
            {
                // Otherwise, delegate error handling to super.
                PerformCommonErrorHandling(ex);
            }
            else if (r != null)
            {
                // Token, user id and user name are stored before navigation, so the next page sees
                // a signed-in session.
                Session.UserAuthToken = r.Result.UserAuthToken;

                //Set the user id in the session - important to store it on the device along with the auth token
                Session.UserId = r.Result.UserId;
                // The stored name is the entered Email, not a server value; below, an account with
                // HasAudioAds false gets Int32.MaxValue minutes as timeout, otherwise the server's
                // ListeningTimeoutMinutes.
                Session.UserName = this.Email;

                //Set the listening timeout for the session
                Session.ListeningTimeoutMinutes = !r.Result.HasAudioAds
                                                    ? Int32.MaxValue
                                                    : r.Result.ListeningTimeoutMinutes;

                //Set the tracking state for the user account
                SessionHelper.SetIsTrackingEnabled(r.Result.TrackingEnabled);

                // Associate the device id - fire and forget operation
                this.Model.AssociateDevice(HostInformation.PublisherHostId,
                    (exc, resp) =>
                    {
                        // Status must be exactly "ok"; any other outcome, including an exception,
                        // leaves the device unmarked, and the navigation below does not wait for
                        // this call.
                        if (resp != null && resp.Status != null && resp.Status == "ok")
                        {
                            Session.SetDeviceAssociated(this.Email); //Record that the device associate was successful
                        }
                    });

                //Registration and login were both successful - navigate to next registration page
                UiOperations.NavigateTo(FirstRunLockscreen.Path);
            }
        }

        /// <summary>
        /// Verifies that the completed form has non-null and non-empty values in the required field
        /// set. If validation fails, an error message is displayed to the user.
        /// </summary>
        /// <returns>Whether or not the prevalidation succeeded</returns>
        private bool CanSuccessfullyPrevalidate()
        {
            // Checks run in field order and the first failure wins, so one message shows at a
            // time; each branch sets its own highlight and clears those of later fields, leaving
            // earlier ones as they are. Example: Email "a@b" with Password "abcd" passes the blank
            // and space checks but fails Length < 5, highlighting Password.
            var error = string.Empty;

            if (string.IsNullOrWhiteSpace(Email))
            {
                error = AppResources.Error_1011;
                EmailHighlight = true;
                PasswordHighlight = false;
                ZipCodeHighlight = false;
                BirthYearHighlight = false;
            }
            else if (string.IsNullOrWhiteSpace(Password))
            {
                error = AppResources.Error_1012_Blank;
                PasswordHighlight = true;
                ZipCodeHighlight = false;
                BirthYearHighlight = false;
            }
            else if (Password.Contains(" "))
            {
                // Only a literal space is checked; tabs and other whitespace pass this branch.
                error = AppResources.Error_1012_ContainsWhiteSpace;
                PasswordHighlight = true;
                ZipCodeHighlight = false;
                BirthYearHighlight = false;
            }
            else if (Password.Length < 5)
            {
                error = AppResources.Error_1012_TooShort;
                PasswordHighlight = true;
                ZipCodeHighlight = false;
                BirthYearHighlight = false;
            }
            else if (string.IsNullOrWhiteSpace(ZipCode))
            {
                error = AppResources.Error_1024_Blank;
                ZipCodeHighlight = true;
                BirthYearHighlight = false;
            }
            else if (string.IsNullOrWhiteSpace(BirthYear))
            {
                error = AppResources.Error_1025_Blank;
                BirthYearHighlight = true;
            }
            else if (BirthYear.Length != 4)
            {
                // Length only: "199" fails, but any four characters pass, including non-digits,
                // which RegisterAction then parses.
                error = AppResources.Error_1025_Invalid;
                BirthYearHighlight = true;
            }
            else if (!IsMale && !IsFemale)
            {
                // Gender and terms failures set no highlight.
                error = AppResources.Error_GenderNotSpecified;
            }
            else if (AgreeToTerms == false)
            {
                error = AppResources.Error_TermsNotAccepted;
            }

            // Assigned even when no check failed, so a previous message is cleared on success.
            ErrorMessage = error;
            return string.IsNullOrWhiteSpace(error); // true iff error message is empty or null
        }

        /// <summary>
        /// Give the UI a chance to respond to errors from the server.
        /// </summary>
        /// <returns>true if the error from the server was handled.</returns>
        private bool HandleError(ServerErrorResponse response)
        {
            // Each known code sets a message and highlight pattern like prevalidation; an unlisted
            // code changes nothing and returns false, so the caller falls back to common error
            // handling.
            var handled = false;

            switch (response.Code)
            {
                case ErrorCode.InvalidUsername:
                    ErrorMessage = AppResources.Error_1011;
                    EmailHighlight = true;
                    PasswordHighlight = false;
                    ZipCodeHighlight = false;
                    BirthYearHighlight = false;
                    handled = true;
                    break;
                case ErrorCode.InvalidPassword:
                    // A server password rejection reuses the blank-password message.
                    ErrorMessage = AppResources.Error_1012_Blank;
                    PasswordHighlight = true;
                    ZipCodeHighlight = false;
                    BirthYearHighlight = false;
                    handled = true;
                    break;
                case ErrorCode.UsernameAlreadyExists:
                    ErrorMessage = AppResources.Error_1013;
                    EmailHighlight = true;
                    PasswordHighlight = false;
                    ZipCodeHighlight = false;
                    BirthYearHighlight = false;
                    handled = true;
                    break;
                case ErrorCode.InvalidZipCode:
                    // A server zip code rejection reuses the blank zip code message.
                    ErrorMessage = AppResources.Error_1024_Blank;
                    ZipCodeHighlight = true;
                    BirthYearHighlight = false;
                    handled = true;
                    break;
                case ErrorCode.InvalidBirthYear:
                    ErrorMessage = AppResources.Error_1036_InvalidDateOfBirth;
                    BirthYearHighlight = true;
                    handled = true;
                    break;
                case ErrorCode.UserTooYoung:
                    // Too young clears the message and leaves the form for the age restriction
                    // page instead of highlighting a field.
                    ErrorMessage = string.Empty;
                    UiOperations.NavigateTo(AgeRestriction.Path);
                    handled = true;
                    break;
                case ErrorCode.InvalidGender:
                    ErrorMessage = AppResources.Error_1027;
                    handled = true;
                    break;
            }
            return handled;
        }

        #region Private fields

        private DelegateCommand registerCommand;
        private string email;
        private String password;
        private bool? agreeToTerms;
        private bool? emailOptIn;
        private bool genderIsMale;
        private bool genderIsFemale;
        private string birthYear;
        private string zipCode;
        private string errorMessage;
        /// <summary>
        /// Set by Cancel or by the CheckIPAddress failure path, cleared at the start of each
        /// RegisterAction, and read only by UserRegistrationCallback.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// False by default until the constructor sets CanRegister to true.
        /// </summary>
        private bool canRegisterField;
        private bool emailHighlightField;
        private bool passwordHighlightField;
        private bool zipCodeHighlightField;
        private bool birthYearHighlightField;

        #endregion
    }
}
