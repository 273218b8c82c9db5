/*
 * Shared base for the app's view models: it keeps a busy counter that drives IsLoading and clears
 * ProgressMessage, and turns failures from model calls into user messages.
 * PerformCommonErrorHandling sends server error codes to HandleGenericErrorResponses and
 * everything else to HandleGenericError, which passes web failures on to HandleWebExceptionError.
 * Sign-in, sign-out and a licensing check of the network address wrap model calls. Nearly all UI
 * work is posted through the dispatcher because model callbacks may arrive off the UI thread.
 * Sign-out raises the busy counter and lowers it again, either on error or in the session cleanup.
 */
using System;
using System.Net;
using Windows.Phone.ApplicationModel;
using Microsoft.Phone.BackgroundAudio;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using Windows.Phone.System.Analytics;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Diagnostics;
using Ixmezo.Helpers;
using Ixmezo.Resources;
using Ixmezo.Views;

namespace Ixmezo.ViewModels {
    public class ViewModelBase: CanNotifyPropertyChanged {

        /// <summary>
        /// Static, so every view model shares it: once one CheckIPAddress call succeeds, later
        /// calls in the same process skip the licensing request and succeed at once.
        /// </summary>
        static bool networkAddressOk = false;

        public ViewModelBase(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model) {
            this.UiOperations = uiOperations;
            this.Session = RalroZa.Helpers.SessionManager.Instance;

            this.Model = model;

            // Signalled at the end of each SignOutUser callback, when the session cleanup may
            // still be queued on the dispatcher and not yet run.
            TestHookAsyncManualResetEvent = new Helpers.AsyncManualResetEvent();
        }
    
        /// <summary>
        /// Number of operations in progress; IsLoading is true while it is above zero.
        /// </summary>
        int runningOperationCount = 0;

        public int RunningOperationCount {
            get { return runningOperationCount; }
            set {
                // Clamped at zero, so a decrement from 0 stores 0, not -1. The IsLoading
                // notification is posted to the root frame's dispatcher and is skipped while
                // RootFrame is null.
                runningOperationCount = Math.Max(0, value);
                if (App.RootFrame != null) {
                    App.RootFrame.Dispatcher.BeginInvoke(() => {
                        this.OnPropertyChanged("IsLoading");
                        // This check runs inside the posted action, so it reads the count as it is
                        // then and clears ProgressMessage only if it is still 0 at that moment.
                        if (runningOperationCount == 0) { ProgressMessage = null; }
                    });
                }
            }
        }

        public Helpers.AsyncManualResetEvent TestHookAsyncManualResetEvent { get; set; }

        string progressMessage;

        /// <summary>
        /// Raises PropertyChanged on whatever thread sets it; RunningOperationCount sets it to null
        /// from the dispatcher.
        /// </summary>
        public string ProgressMessage {
            get { return progressMessage; }
            set {
                progressMessage = value;
                this.OnPropertyChanged("ProgressMessage");
            }
        }

        /// <summary>
        /// Computed from the counter, with no setter; its change notification comes from the
        /// RunningOperationCount setter.
        /// </summary>
        public bool IsLoading { get { return RunningOperationCount > 0; } }

        public IUiOperations UiOperations { get; set; }
        public ISessionManager Session { get; private set; }
        public IIxmezoModel Model { get; set; }

        public virtual void OnNavigateFrom() { }
        public virtual void OnNavigateTo() { }

        /// <summary>
        /// Posts the navigation to the dispatcher so model callbacks can call it; when called from
        /// inside a dispatched action, it runs after that action finishes.
        /// </summary>
        internal void NowNavigateTo(Uri pageUri) {
            Deployment.Current.Dispatcher.BeginInvoke(() => { UiOperations.NavigateTo(pageUri); });
        }

        internal void HideSip() // For some reason a regular Focus does not hide the on screen keyboard, so handle focusing in a special way
        {
        	// Does nothing when the root visual is not a TransitionFrame.
        	var frame = Application.Current.RootVisual as TransitionFrame;
        	if (frame != null) frame.Focus();
        }
        
        /// <summary>
        /// Null is ignored. A ServerResponseException is handled by its server error code; anything
        /// else, including a WebException, goes through HandleGenericError.
        /// </summary>
        internal void PerformCommonErrorHandling(Exception exception) {
            if (exception == null) return;

            if (exception is ServerResponseException) {
                HandleGenericErrorResponses((exception as ServerResponseException).Response);
                return;
            }

            HandleGenericError(exception);
        }

        internal void HandleGenericErrorResponses(RalroZa.Models.ServerErrorResponse response) {
            // Each case posts its UI work to the dispatcher, since model callbacks can reach this
            // method. Codes that are not listed fall to the default case, which shows the server's
            // own message titled "Error " plus the code, e.g. code 5000 gives "Error 5000".
            switch (response.Code) {
                case ErrorCode.InternalError:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_0);
                    });
                    break;
                case ErrorCode.MaintenanceMode:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1);
                    });
                    break;
                // All of these codes share the one generic message.
                case ErrorCode.UrlParamMissingMethod:
                case ErrorCode.UrlParamMissingAuthToken:
                case ErrorCode.UrlParamMissingPartnerId:
                case ErrorCode.UrlParamMissingUserId:
                case ErrorCode.SecureProtocolRequired:
                case ErrorCode.ParameterTypeMismatch:
                case ErrorCode.ParameterMissing:
                case ErrorCode.ParameterValueInvalid:
                case ErrorCode.ApiVersionNotSupported:
                case ErrorCode.MethodNotFound:
                case ErrorCode.NonSecureProtocolRequired:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_Generic);
                    });
                    break;

                // Shows the message, then closes the app.
                case 12: // Invalid USAGE Access
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_12);
                        UiOperations.CloseApp();
                    });
                    break;

                case ErrorCode.TimeOutOfSync:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_13);
                    });
                    break;

                case ErrorCode.ReadOnlyMode:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1000);
                    });
                    break;

                // Signs the user in again instead of showing a message at once. The message
                // appears only if sign-in succeeds, because SignInUser calls the callback only
                // with true; otherwise SignInUser opens the sign-in page or reports its own
                // exception.
                case ErrorCode.InvalidAuthToken: // Authentication Failure
                    SignInUser((success) => {
                        Deployment.Current.Dispatcher.BeginInvoke(() => { UiOperations.ShowMessage(AppResources.Error_1001); });
                    });
                    break;

                case ErrorCode.InvalidLogin:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1002);
                    });
                    break;

                // SignOutUser(true) clears the session even if disassociation fails, so the user
                // ends up on the sign-in page either way.
                case ErrorCode.UserNotActive:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1003);
                        SignOutUser(true);
                    });
                    break;

                // Shows the message, then returns to the main page.
                case ErrorCode.UserNotAuthorized:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1004);
                        UiOperations.NavigateTo(MainPage.Path());
                    });
                    break;

                case ErrorCode.MaxStationsReached:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1005);
                    });
                    break;

                case ErrorCode.StationDoesNotExist:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1006);
                        UiOperations.NavigateTo(MainPage.Path());
                    });
                    break;

                case ErrorCode.ComplimentaryPeriodAlreadyInUse:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1007);
                    });
                    break;

                case ErrorCode.CallNotAllowed:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1008);
                    });
                    break;

                // Clears the cached view models and the station session and marks the device
                // unassociated locally, without calling DisassociateDevice, then stops the
                // background track. NowNavigateTo posts again, so the sign-in page opens after
                // this action has finished.
                case ErrorCode.DeviceNotFound: // Device not Associated with User. This code will be returned to any account action request (excluding getDeviceListener) for a device that is not associated with the user, generally speaking this means user.partnerAuthToken is missing.
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1009);
                        App.MainVm = null;
                        App.AllStationsVm = null;
                        Session.DeleteStationSession();
                        Session.SetDeviceNotAssociated();
                        Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track = null;
                        NowNavigateTo(SignIn.Path(""));
                    });
                    break;

                case ErrorCode.PartnerNotAuthorized:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1010);
                    });
                    break;

                case ErrorCode.InvalidUsername:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1011);
                    });
                    break;

                case ErrorCode.DeviceAlreadyAssociatedToAccount:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1014);
                    });
                    break;

                case ErrorCode.DeviceMetadataTooLong:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1015);
                    });
                    break;

                case ErrorCode.InvalidEmailAddress:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1016);
                    });
                    break;

                case ErrorCode.StationNameTooLong:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1017);
                    });
                    break;

                case ErrorCode.ExplicitPinIncorrect:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1018);
                    });
                    break;

                case ErrorCode.ExplicitContentFilterNotEnabled:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1019);
                    });
                    break;

                case ErrorCode.ExplicitPinMalformed:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1020);
                    });
                    break;

                case ErrorCode.ExplicitPinNotSet:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1021);
                    });
                    break;

                case ErrorCode.ExplicitPinAlreadySet:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1022);
                    });
                    break;

                case ErrorCode.DeviceModelInvalid:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1023);
                    });
                    break;

                case ErrorCode.UserNotFound:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1029);
                    });
                    break;

                case ErrorCode.InvalidAdToken:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1030);
                    });
                    break;

                case ErrorCode.ErrorQuickmixRequiresMoreStations:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1031);
                    });
                    break;

                case ErrorCode.ErrorRemovingTooManySeeds:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1032);
                    });
                    break;

                case ErrorCode.ErrorDeviceModelAlreadyExists:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1033);
                    });
                    break;

                case ErrorCode.ErrorDeviceDisabled:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(AppResources.Error_1034);
                    });
                    break;

                // Falls back to the server's message text, so an unlisted code still gives the
                // user specific feedback.
                default:
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        UiOperations.ShowMessage(response.Message, "Error " + response.Code);
                    });
                    break;
            }
        }


        internal void HandleGenericError(Exception exception) {
            if (exception is WebException) {
                HandleWebExceptionError(exception as WebException);
                return;
            }

            // The message is read before posting so the action captures a string. Raw exception
            // text is shown only when a debugger is attached; otherwise the user sees the generic
            // message.
            var messageToDisplay = exception.Message;
            if (Debugger.IsAttached) {
                Deployment.Current.Dispatcher.BeginInvoke(() =>  { UiOperations.ShowMessage(messageToDisplay, "Error"); });
            } else {
                Deployment.Current.Dispatcher.BeginInvoke(() => { UiOperations.ShowMessage(AppResources.Error_Generic); });
            }

        }

        internal bool IsNotRunningInKidsCorner()
        {
            // True unless the application profile reports Alternate mode.
            return ApplicationProfile.Modes != ApplicationProfileModes.Alternate;
        }

        /// <summary>
        /// Each result is handled on the dispatcher. If the address is allowed and there is no
        /// exception, the static flag is set and successCallback runs. If it is explicitly not
        /// allowed, Error_12 is shown, failedCallback runs and the app closes. Anything else (no
        /// answer, or an exception) either retries, hands a WebException to common handling, or,
        /// once retries reach 0, shows Error_1001, calls failedCallback and closes the app. With
        /// the default retries of 2, non-web failures allow at most three requests: 2, 1, then 0.
        /// </summary>
        internal void CheckIPAddress(string networkAddress, Action successCallback, Action failedCallback = null, int retries = 2) {
           
            if (!networkAddressOk) {
                Model.TestCheckLicensing(networkAddress,
                (ex, isAllowed) => {
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        // If an exception comes back with isAllowed true, this test fails and the
                        // last branch handles it.
                        if (isAllowed.HasValue && isAllowed.Value && ex == null)
                        {
                            networkAddressOk = true;
                            successCallback.Invoke();
                        }
                        else if (isAllowed.HasValue && isAllowed.Value == false)
                        {
                            UiOperations.ShowMessage(AppResources.Error_12);
                            if (failedCallback != null) { failedCallback.Invoke(); }
                            UiOperations.CloseApp();
                        } else
                        {
                            if (retries > 0)
                            {
                                // A WebException is not retried: it is reported once and
                                // failedCallback runs, and the app stays open.
                                if (ex is WebException)
                                {
                                    PerformCommonErrorHandling(ex);
                                    if (failedCallback != null) { failedCallback.Invoke(); };
                                }
                                else
                                {
                                    // The retry starts from the dispatcher thread with one retry
                                    // fewer, passing both callbacks on unchanged.
                                    CheckIPAddress(networkAddress, successCallback, failedCallback, retries - 1);
                                }
                            } else
                            {
                                UiOperations.ShowMessage(AppResources.Error_1001);
                                if (failedCallback != null) { failedCallback.Invoke(); }
                                UiOperations.CloseApp();
                            }
                        }
                    });
                });
            } else
            {
                // Runs synchronously on the caller's thread, unlike the checked path, where
                // successCallback runs on the dispatcher.
                successCallback.Invoke();
                return;
            }
        }
        
        /// <summary>
        /// async void, so callers cannot await it; every exception, including any thrown by
        /// callback, is caught here and sent to PerformCommonErrorHandling. callback only ever
        /// receives true; a false result sends the user to the sign-in page, with deeplink passed
        /// into its path.
        /// </summary>
        internal async void SignInUser(Action<bool> callback, string deeplink = null) {
            try {

                if (await SessionHelper.SignInUserAsync(Model)) {
                    callback.Invoke(true);
                } else
                {
                    NowNavigateTo(SignIn.Path(deeplink));
                }
            } catch (Exception ex) {
                PerformCommonErrorHandling(ex);
            }
        }

        internal void SignOutUser(bool ignoreExceptions = false) {
            // Raised before the call and lowered on every path: directly on the non-ignored error
            // path, or inside ClearSessionAfterSignOut on the other two.
            RunningOperationCount++;
            Model.DisassociateDevice(HostInformation.PublisherHostId, (exc, resp) => {
                if (exc == null) {
                    ClearSessionAfterSignOut();
                } else {
                    // On the ignoreExceptions path the count is lowered in
                    // ClearSessionAfterSignOut instead.
                    if (!ignoreExceptions) {
                        RunningOperationCount--;
                        PerformCommonErrorHandling(exc);
                    } else {
                        ClearSessionAfterSignOut();
                    }
                }
                this.TestHookAsyncManualResetEvent.Set();
            });
        }

        void ClearSessionAfterSignOut() {
            // All cleanup runs on the dispatcher in this order: drop the cached main and
            // all-stations view models, clear authentication, delete the station and lockscreen
            // sessions, mark the device unassociated, and stop the background track. Then the busy
            // count is lowered and the sign-in page opens with an empty deeplink.
            Deployment.Current.Dispatcher.BeginInvoke(() => {
                App.MainVm = null;
                App.AllStationsVm = null;
                SessionHelper.ClearAuthenticationInfo();
                Session.DeleteStationSession();
                Session.DeleteLockscreenSession();
                Session.SetDeviceNotAssociated();

                try {
                    Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.Instance.Track = null;
                } catch (InvalidOperationException) {
                    // This is thrown when running on the emulator
                }

                // Lowered here rather than in SignOutUser, so IsLoading stays true until the
                // cleanup has finished.
                RunningOperationCount--;

                UiOperations.NavigateTo(SignIn.Path(""));
            });
        }

        void HandleWebExceptionError(WebException ex) {
            // RequestCanceled gets its own message. An UnknownError whose message contains
            // "NotFound" also opens the NoConnection page. Any other status shows only the web
            // error message.
            if (ex.Status == WebExceptionStatus.RequestCanceled) {
                Deployment.Current.Dispatcher.BeginInvoke(() => { UiOperations.ShowMessage(AppResources.OperationCancelledError); });
            } else if (ex.Status == WebExceptionStatus.UnknownError && ex.Message.Contains("NotFound")) {
                Deployment.Current.Dispatcher.BeginInvoke(() => { 
                    UiOperations.ShowMessage(AppResources.Error_WebError);
                    // NowNavigateTo posts again, so the navigation follows the message.
                    NowNavigateTo(Views.NoConnection.Path);
                });
            } else {
                Deployment.Current.Dispatcher.BeginInvoke(() => { UiOperations.ShowMessage(AppResources.Error_WebError); });
            }
        }
    }
}
