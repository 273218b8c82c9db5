/*
 * Drives a settings page: the constructor builds the list of navigation entries, and other members
 * expose version text, user name, audio quality and lazily created commands that navigate, sign
 * out, disassociate the device or mail the log. The explicit-content toggle is the stateful part.
 * callingServerField starts true, so the first read of ServerCallProgressBarFlag starts one
 * UserGetExplicitContentFilter request, and ExplicitCallback stores the result. Changing FilterOn
 * flips filterEnabled at once and sends UserSetExplicitContentFilter; SetExplicitCallback keeps
 * the server's value or undoes the flip. Both callbacks retry after SignInUser on an expired token
 * or time error, and UpdateUI re-notifies every property derived from these flags.
 */
using System;
using Ixmezo.Resources;
using Ixmezo.Views;
using Ixmezo.CommandBinding;
using RalroZa;
using System.Collections.Generic;
using RalroZa.Models;
using System.Windows.Input;
using System.Windows;
using RalroZa.Helpers;
using RalroZa.Exceptions;
using System.Xml;
using System.Reflection;
using Microsoft.Phone.Tasks;
using Windows.Phone.System.Analytics;
using Windows.Phone.ApplicationModel;

namespace Ixmezo.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel(IUiOperations uiOperations, RalroZa.Helpers.ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
            // Insertion order is display order; the lock screen entry, when added, comes last.
            settingItems.Add(new SettingItemModel(AppResources.Settings_Account_Label, SettingsAccount.Path, this));
            settingItems.Add(new SettingItemModel(AppResources.Settings_Advanced, SettingsAdvanced.Path, this));
            settingItems.Add(new SettingItemModel(AppResources.Settings_IxmezoOne, new Uri(AppResources.IxmezoOneUri, UriKind.Absolute),this));
            // Stays collapsed until ExplicitCallback sees a ReadOnlyMode error; the property
            // raises no change itself, so UpdateUI notifies it.
            ReadOnlyVisibility = Visibility.Collapsed;

            gettingExplicitSetting = false;

            // The lock screen entry is added only when the profile mode is not Alternate.
            if (ApplicationProfile.Modes != ApplicationProfileModes.Alternate)
            {
                settingItems.Add(new SettingItemModel(AppResources.Settings_LockScreen, LockScreenPreview.Path, this));
            }
        }

        public List<SettingItemModel> Options
        {
            // Returns the list itself, not a copy.
            get { return settingItems; }
        }

        public string VersionNumber
        {
            get
            {
                // Takes the text between the first '=' and the next ',' of the assembly full name,
                // which is the Version value in the standard "Name, Version=..., Culture=..."
                // form.
                var version = Assembly.GetExecutingAssembly().FullName.Split('=')[1];
                return version.Split(',')[0];
            }
        }

        public string VersionNumberDate
        {
            get
            {
                // Returns the Version attribute of the first App element in WMAppManifest.xml,
                // opening and reading the file on each access; XmlXapResolver resolves the file
                // from the application package.
                using (var reader = XmlReader.Create("WMAppManifest.xml", new XmlReaderSettings() { XmlResolver = new XmlXapResolver() }))
                {
                    reader.ReadToDescendant("App");
                    return reader.GetAttribute("Version");
                }
            }
        }

        public string UserName
        {
            get
            {
                // Falls back to the name recorded for an associated device when the session name
                // is null or empty.
                string userName = Session.UserName;

                if (String.IsNullOrEmpty(userName))
                {
                    userName = Session.GetUserNameForAssociatedDevice();
                }

                return userName;
            }
        }

        public IEnumerable<AudioQualitySetting> AvailableAudioQualities 
        {
            // A new array on each read, ordered high to low.
            get { return new AudioQualitySetting[] { AudioQualitySetting.High, AudioQualitySetting.Medium, AudioQualitySetting.Low }; }
         }

        public Visibility ReadOnlyVisibility { get; set; }

        public AudioQualitySetting SelectedAudioQuality
        {
            get
            {
                // Reads and writes the session settings directly; no change notification is
                // raised.
                return Session.Settings.SelectedAudioQuality;
            }
            set
            {
                Session.Settings.SelectedAudioQuality = value;
            }
        }

        public bool ServerCallProgressBarFlag
        { 
            get
            {
                // Reading this property has a side effect: while the call flag is set and no fetch
                // has started, it starts UserGetExplicitContentFilter. gettingExplicitSetting is
                // not reset afterwards, so at most one fetch starts this way per instance; retries
                // come from ExplicitCallback. Load is empty, so this binding read is what loads
                // the setting.
                if (callingServerField && !gettingExplicitSetting)
                {
                    gettingExplicitSetting = true;
                    Model.UserGetExplicitContentFilter(ExplicitCallback);
                }
                return callingServerField;
            }
        }

        public Visibility ErrorVisibility
        {
            get
            {
                // errorFlag is only ever set to true in this class, so once shown the error panel
                // stays visible for the rest of this instance's life.
                return errorFlag ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ToggleIsEnabled
        {
            get
            {
                // Disabled when IsNotRunningInKidsCorner returns false, after an error, and while
                // a server call runs, including the initial fetch.
                if(!IsNotRunningInKidsCorner() || errorFlag || callingServerField) 
                {
                    return false;
                }
                return true;
            }
        }

        public ICommand SwitchAccountsCommand
        {
            get
            {
                // Each command is created on first read and cached in its field, so bindings get
                // the same instance every time.
                return switchAccountsCommandField ?? (switchAccountsCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { SwitchAccounts(); })
                    ));
            }
        }

        public ICommand InvalidateAuthTokenCommand
        {
            get
            {
                return invalidateAuthTokenCommandField ?? (invalidateAuthTokenCommandField = new DelegateCommand(
                    new Action<object>((param) =>
                    {
                        // Runs without confirmation, unlike switching accounts or disassociating
                        // the device.
                        SessionHelper.InvalidateAuthenticationToken();
                    })
                    ));
            }
        }

        public ICommand DisassociateDeviceCommand
        {
            get
            {
                return disassociateDeviceCommandField ?? (disassociateDeviceCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { DisassociateDevice(); })
                    ));
            }
        }

        public ICommand EmailBapLogCommand
        {
            get
            {
                return emailBapLogCommandField ?? (emailBapLogCommandField = new DelegateCommand(
                    new Action<object>((param) =>
                    {
                        try
                        {
                            // Same version extraction as VersionNumber.
                            var version = Assembly.GetExecutingAssembly().FullName.Split('=')[1];
                            var versionNumber = version.Split(',')[0];

                            var bapLog = Log.ReadAllMessages();
                            // A null or empty log opens no composer.
                            if (!string.IsNullOrEmpty(bapLog))
                            {
                                EmailComposeTask email = new EmailComposeTask();
                                // A fixed recipient list; the log text becomes the body and the
                                // version goes into the subject.
                                email.To = "tester1@mail.example; tester2@mail.example; tester3@mail.example; tester4@mail.example; tester5@mail.example";
                                email.Subject = "Ixmezo BAP Log. V" + versionNumber;
                                email.Body = bapLog;
                                email.Show();
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure, including in version parsing or reading the log, is
                            // shown in a message box with the full exception text.
                            MessageBox.Show("Error trying to email BAPLog. " + e.ToString());
                        }
                    })
                    ));
            }
        }

        public ICommand TermsOfUseCommand
        {
            get
            {
                return termsOfUseCommandField ?? (termsOfUseCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { TermsOfUse(); })
                    ));
            }
        }

        public ICommand LockScreenPageCommand
        {
            get
            {
                return lockscreenPageCommandField ?? (lockscreenPageCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { LockScreenPage(); })
                    ));
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return helpCommand ?? (helpCommand = new DelegateCommand(
                    new Action<object>(delegate(object param) { Help(); })
                    ));
            }
        }

        public ICommand PrivacyCommand
        {
            get
            {
                return privacyCommandField ?? (privacyCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { Privacy(); })
                    ));
            }
        }

        public ICommand NoticesCommand
        {
            get
            {
                return noticesCommandField ?? (noticesCommandField = new DelegateCommand(
                    new Action<object>(delegate(object param) { Notices(); })
                    ));
            }
        }

        public bool FilterOn
        {
            // Inverse mapping: FilterOn true means the explicit content filter is disabled, so
            // filterEnabled false reads as true.
            get { return !filterEnabled; }
            set
            {
                // Setting the value already shown does nothing. Otherwise filterEnabled flips
                // before the server answers; for example, FilterOn true→false sets filterEnabled
                // true and sends true.
                if (filterEnabled == !value)
                {
                    return;
                }
                filterEnabled = !value;
                DoSetFilter();
            }
        }

        #region Debugging Options

        public bool IsDebug
        {
            // The debugging options are constants, so any view bound to them keeps that part
            // hidden or empty.
            get { return false; }
        }

        public bool IsLogging
        {
            get { return false; }
        }

        public string TestData
        {
            get { return null; }
        }

        #endregion Debugging Options

        #region Navigation Action Operations

        public void Privacy()
        {
            UiOperations.NavigateTo(new Uri(AppResources.SettingsPrivacyUri, UriKind.Absolute));
        }

        public void Help()
        {
            UiOperations.NavigateTo(new Uri(AppResources.SettingsHelpUri, UriKind.Absolute));
        }

        public void LockScreenPage()
        {
            UiOperations.NavigateTo(LockScreenPreview.Path);
        }

        public void TermsOfUse()
        {
            UiOperations.NavigateTo(new Uri(AppResources.SettingsTermsOfUseUri, UriKind.Absolute));
        }

        public void Notices()
        {
            UiOperations.NavigateTo(SettingsLibraries.Path);
        }

        #endregion Navigation Action Operations

        #region Non-Navigation Action Operations

        public void SwitchAccounts()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => 
            {
                // The confirmation runs queued on the dispatcher, and SignOutUser is called with
                // false only on OK.
                if (UiOperations.ShowMessage(AppResources.Settings_ConfirmSwitchAccountsBody, AppResources.Settings_ConfirmSwitchAccountsCaption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    SignOutUser(false);
                } 
            });
        }

        public void DisassociateDevice()
        {
            // Shown synchronously, unlike SwitchAccounts; only OK starts the call.
            var dialogResult = UiOperations.ShowMessage(AppResources.DebugSettings_DisassociateDeviceMessage, AppResources.DebugSettings_DisassociateDeviceCaption, MessageBoxButton.OKCancel);
            
            if (dialogResult == MessageBoxResult.OK)
            {
                RunningOperationCount++;
                // The result and any exception are ignored; the callback only balances the
                // operation counter.
                Model.DisassociateDevice(HostInformation.PublisherHostId,
                    (exc, resp) =>
                    {
                        RunningOperationCount--;
                    });
            }
        }

        internal void Load()
        {
        }

        #endregion Non-Navigation Action Operations

        #region Server Callbacks

        /// <summary>
        /// Callback used when getting signal from server about the explicit setting
        /// </summary>
        internal void ExplicitCallback(Exception ex, UserGetExplicitContentFilterResponse response)
        {
            // Cleared first on every path, including the token-retry path.
            callingServerField = false;

            if (null == ex && null != response)
            {
                // A status other than "ok" keeps the old filter value and sets errorFlag, which
                // disables the toggle and shows the error panel.
                if (response.Status == "ok")
                {
                    filterEnabled = response.Result.IsExplicitContentFilterEnabled;
                }
                else
                {
                    errorFlag = true;
                }
                UpdateUI();
            }
            else if (null != ex)
            {
                // An expired token or time error triggers SignInUser, counted as a running
                // operation, and then repeats the same request on the dispatcher whatever the
                // sign-in result.
                if(ex is ServerResponseException 
                    && ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken ||
                        (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync))
                {
                    //Token has expired and needs to be refreshed, so try to sign the user in again
                    RunningOperationCount++;
                    SignInUser((success) => Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        RunningOperationCount--;
                        Model.UserGetExplicitContentFilter(ExplicitCallback);
                    }), null);
                }
                else if ((ex is ServerResponseException && (ex as ServerResponseException).Response.Code == ErrorCode.ReadOnlyMode))
                {
                    // ReadOnlyMode shows the read-only notice and disables the toggle through
                    // errorFlag.
                    ReadOnlyVisibility = Visibility.Visible;
                    errorFlag = true;
                    UpdateUI();
                }
                else
                {
                    // Other errors go to the common handler without an UpdateUI call here.
                    PerformCommonErrorHandling(ex);
                }
            }
        }

        /// <summary>
        /// Callback used by switch when setting explicit content filter
        /// </summary>
        internal void SetExplicitCallback(Exception ex, UserSetExplicitContentFilterResponse response)
        {
            if (ex == null && response != null)
            {
                // Only a response clears callingServerField here; the retry path keeps it set, so
                // the toggle stays disabled until the repeated call answers.
                callingServerField = false;
                if (response.Status == "ok")
                {
                    // The server's value replaces the optimistic one set by FilterOn.
                    filterEnabled = response.Result.IsExplicitContentFilterEnabled;
                }
                else
                {
                    errorFlag = true;
                }
                //set flag according to explicit content filter
                if (filterEnabled)
                {
                    // Runs whenever filterEnabled ends up true; after a non-"ok" status that is
                    // still the optimistic value from FilterOn.
                    this.Session.SetShouldClearPlaylist();
                }
            }
            else if (ex != null)
            {
                if (ex is ServerResponseException
                    && ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken ||
                        (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync))
                {
                    //Token has expired and needs to be refreshed, so try to sign the user in again
                    RunningOperationCount++;
                    SignInUser((success) => Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        RunningOperationCount--;
                        // Resends the current, already flipped filterEnabled.
                        Model.UserSetExplicitContentFilter(filterEnabled, SetExplicitCallback);
                    }), null);
                }
                else
                {
                    // Undoes the optimistic flip from the FilterOn setter, so the toggle shows the
                    // value before the failed change; the call is over, so the toggle is usable again.
                    callingServerField = false;
                    filterEnabled = !filterEnabled;
                    PerformCommonErrorHandling(ex);
                }
            }
            // Reached on every path, including the retry path, so the view reflects
            // callingServerField and filterEnabled at once.
            UpdateUI();
        }
        #endregion Server Callbacks

        #region Private helpers
        private void UpdateUI()
        {
            // Raising ServerCallProgressBarFlag makes bound views re-read its getter, which starts
            // a fetch only once per instance.
            OnPropertyChanged("ServerCallProgressBarFlag");
            OnPropertyChanged("ToggleIsEnabled");
            OnPropertyChanged("ErrorVisibility");
            OnPropertyChanged("FilterOn");
            OnPropertyChanged("ReadOnlyVisibility");
        }

        /// <summary>
        /// Prepare to call UserSetExplicitContentFilter.
        /// </summary>
        private void DoSetFilter()
        {
            // Marks the call as running before sending, so ToggleIsEnabled turns false once
            // UpdateUI notifies; SetExplicitCallback clears the flag.
            callingServerField = true;
            Model.UserSetExplicitContentFilter(filterEnabled, SetExplicitCallback);
            UpdateUI();
        }

        #endregion Private Helpers

        #region Private fields

        private List<SettingItemModel> settingItems = new List<SettingItemModel>();
        
        private ICommand switchAccountsCommandField;
        private ICommand disassociateDeviceCommandField;
        private ICommand invalidateAuthTokenCommandField;
        private ICommand emailBapLogCommandField;
        private ICommand termsOfUseCommandField;
        private ICommand helpCommand;
        private ICommand privacyCommandField;
        private ICommand lockscreenPageCommandField;
        private ICommand noticesCommandField;
        /// <summary>
        /// Starts true, so the first ServerCallProgressBarFlag read starts the initial fetch and
        /// the toggle stays disabled until it answers.
        /// </summary>
        private bool callingServerField = true;
        private bool filterEnabled;
        private bool errorFlag;
        /// <summary>
        /// Guards the one-time fetch in the ServerCallProgressBarFlag getter; it is set there and
        /// never cleared.
        /// </summary>
        private bool gettingExplicitSetting;

        #endregion Private fields
    }
}
