/*
 * Backs the forgot-password page: it checks that an email was entered, then asks the model to send
 * the user's password to that address. RetrieveAction first runs CheckIPAddress and, if that
 * succeeds, calls Model.UserEmailPassword; the callback shows a confirmation and navigates back.
 * CanRetrieve gates RetrieveCommand and stays false while a request is outstanding.
 * RunningOperationCount is raised once per attempt and lowered on each exit path. ErrorMessage
 * carries validation text for the view.
 */
namespace Ixmezo.ViewModels
{
    using System;
    using Windows.Networking.Connectivity;
    using CommandBinding;
    using Ixmezo.Resources;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;
    using RalroZa.Models;
    
    public class ForgotPasswordViewModel
        : ViewModelBase
    {
        private DelegateCommand retrieveCommand;

        private string errorMessage;

        private string emailField;

        /// <summary>
        /// Starts true so the command is enabled when the page opens; RetrieveEnabled reads only
        /// this value.
        /// </summary>
        private bool canRetrieveField = true;

        public ForgotPasswordViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
        }
        
        public string ErrorMessage
        {
            get 
            { 
                return this.errorMessage; 
            }
            
            set 
            { 
                this.errorMessage = value;

                OnPropertyChanged("ErrorMessage");
            }
        }
        
        public string Email
        {
            get
            {
                return this.emailField;
            }

            set
            {
                this.emailField = value;
                OnPropertyChanged("Email");
            }
        }
        
        public bool CanRetrieve
        {
            get
            {
                return this.canRetrieveField;
            }

            set
            {
                this.canRetrieveField = value;
                OnPropertyChanged("CanRetrieve");
                // Makes bound controls query RetrieveEnabled again; reading RetrieveCommand here
                // also creates the command if no binding has done so yet.
                this.RetrieveCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand RetrieveCommand
        {
            get
            {
                // Built once, so every binding shares the same instance and receives its
                // RaiseCanExecuteChanged.
                if (this.retrieveCommand == null)
                {
                    this.retrieveCommand = new DelegateCommand(this.RetrieveAction, this.RetrieveEnabled);
                }

                return this.retrieveCommand;
            }
        }

        public bool RetrieveEnabled(object ignored)
        {
            return this.CanRetrieve;
        }

        public void RetrieveAction(object notUsed)
        {
            // Returns before any state changes; CanSuccessfullyPrevalidate has already set
            // ErrorMessage.
            if (!this.CanSuccessfullyPrevalidate())
            {
                return;
            }

            // Disabled before the asynchronous work starts so a second tap cannot send a duplicate
            // request; each completion path below sets it back to true.
            this.CanRetrieve = false;
            // Paired with exactly one decrement: in the model callback when CheckIPAddress
            // succeeds, or in the second delegate when it does not.
            ++this.RunningOperationCount;
            this.HideSip();
            this.CheckIPAddress(null, delegate
            {
                // Created on the first successful response and then reused.
                Action showPasswordSent = null;
                this.Model.UserEmailPassword(this.Email, delegate(Exception exception, UserEmailPasswordResponse response)
                {
                    --this.RunningOperationCount;
                    if (exception != null)
                    {
                        this.PerformCommonErrorHandling(exception);
                    }
                    else
                    {
                        if (showPasswordSent == null)
                        {
                            showPasswordSent = delegate()
                            {
                                this.UiOperations.ShowMessage(AppResources.ForgotPassword_PasswordSent);
                                this.UiOperations.GoBack();
                            };
                        }

                        // The model callback may run off the UI thread, so the message and
                        // navigation are posted to the dispatcher.
                        global::System.Windows.Deployment.Current.Dispatcher.BeginInvoke(showPasswordSent);
                    }

                    // Runs after both success and error, so the command is always re-enabled once
                    // the model answers.
                    global::System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        this.CanRetrieve = true;
                    });
                });
            },
            delegate
            {
                // Second delegate given to CheckIPAddress: it undoes the counter and re-enables
                // the command without calling the model.
                --this.RunningOperationCount;
                this.CanRetrieve = true;
            }, 2);
        }

        private bool HandleError(UserEmailPasswordResponse response)
        {
            bool result = false;
            // Only UserNotFound is mapped to a message and returns true; any other code returns
            // false and leaves ErrorMessage unchanged.
            switch (response.Code)
            {
                case ErrorCode.UserNotFound:
                    this.ErrorMessage = AppResources.Error_1029;
                    result = true;
                    break;
            }

            return result;
        }

        private bool CanSuccessfullyPrevalidate()
        {
            // Starts empty so that a valid email clears any earlier message when assigned below;
            // e.g. Email "  " yields Error_1011 and a return of false.
            string errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(this.Email))
            {
                errorMessage = AppResources.Error_1011;
            }

            this.ErrorMessage = errorMessage;

            return string.IsNullOrWhiteSpace(errorMessage);
        }
    }
}
