/*
 * Runs the app's account pages end to end. Each test readies the radio service through
 * RadioClient, starts the app at a page and runs view-model commands on the UI thread with Ui. It
 * then waits for the page the root frame shows or for a message box, and reads the service's
 * records under Server.Sync. Validation is checked one field at a time, so each step supplies just
 * what the previous error asked for. The tests share statics (the MessageBox answer, the
 * lock-screen provider flag, the session), so each one sets what it relies on first and calls
 * Close last.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.App;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Ixmezo.Views;
using Microsoft.Phone.Controls;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using Windows.Phone.System.Analytics;
using Windows.Phone.System.UserProfile;
using Xunit;
using SignInPage = Ixmezo.Views.SignIn;
using static Ixmezo.Tests.App.AppDriver;

namespace Ixmezo.Tests.Account
{
    public class AccountTests
    {
        /// <summary>An account made on the service, the device free, the app not yet the lock-screen provider.</summary>
        private static string NewAccount()
        {
            // Frees the device and clears the provider flag, a static that would otherwise carry
            // over from an earlier test, so every test starts unassociated.
            RadioClient.FreeDevice();
            LockScreenManager.IsProvidedByCurrentApplication = false;
            string email = RadioClient.NewEmail();
            // Password "secret1", zip 10001 and birth year 1990 are what the sign-in steps and
            // later checks rely on.
            RadioClient.Ok<UserCreateUserResponse>(cb => RadioClient.Model.UserCreateUser(email, "secret1", "10001", 1990, "male", false, cb));
            return email;
        }

        private static void WaitForAssociation(string email)
        {
            // Waits on the app's own session first, then confirms the service's device record
            // under this machine's id names the same user.
            Phone.WaitFor(() => SessionHelper.GetUserNameForAssociatedDevice() == email, "the device associated");
            lock (Server.Sync)
            {
                Assert.Equal(email, Server.Devices[HostInformation.PublisherHostId].Username);
            }
        }

        private static bool Showed(string message)
        {
            // Boxes are recorded as "caption: text", so matching the end after ": " accepts any
            // caption.
            return Messages.Any(m => m.EndsWith(": " + message, StringComparison.Ordinal));
        }

        [Fact]
        public void SignInChecksTheFieldsAssociatesTheDeviceAndGoesOnOrToTheDeepLink()
        {
            string email = NewAccount();
            Start(SignInPage.Path().OriginalString);
            var vm = (SignInViewModel)WaitForPage<SignInPage>().DataContext;

            // With both fields blank, Error_1011 comes back at once; the check runs right after
            // Ui, so these rules are applied before any call to the service.
            Ui(() => vm.SignInCommand.Execute(null));
            Assert.Equal(AppResources.Error_1011, vm.ErrorMessage);
            Ui(() => { vm.Username = email; vm.SignInCommand.Execute(null); });
            Assert.Equal(AppResources.Error_1012_Blank, vm.ErrorMessage);
            Ui(() => { vm.Password = "wrong1"; vm.SignInCommand.Execute(null); });
            // A wrong password is only caught by the service, so the test waits for the box and
            // then checks that the frame stayed on SignIn.
            Phone.WaitFor(() => Showed(AppResources.Error_1002), "the wrong-password message");
            Assert.IsType<SignInPage>(Ui(() => Ixmezo.App.RootFrame.Content));

            Ui(() => { vm.Password = "secret1"; vm.SignInCommand.Execute(null); });
            WaitForPage<FirstRunLockscreen>();
            WaitForAssociation(email);

            // The target is URL-encoded so its own ? and = stay inside one parameter; after the
            // second sign-in the app goes there instead of to the lock-screen page.
            vm = (SignInViewModel)Open<SignInPage>(SignInPage.Path(HttpUtility.UrlEncode("/Views/SettingsAdvanced.xaml?clearBackStack=True")).OriginalString).DataContext;
            Ui(() => { vm.Username = email; vm.Password = "secret1"; vm.SignInCommand.Execute(null); });
            WaitForPage<SettingsAdvanced>();
            Close();
        }

        [Fact]
        public void RegisterShowsEachRuleKeepsTypedFieldsWhileAwayAndSignsTheNewAccountIn()
        {
            SessionManager.Instance.UserName = NewAccount(); // the last listener signed in, then out
            string email = RadioClient.NewEmail();
            Start(Register.Path.OriginalString);
            Register page = WaitForPage<Register>();
            var vm = (RegisterViewModel)page.DataContext;
            // Each entry fills one more field and expects the error for the next missing one. For
            // example, "sec ret" gives the whitespace error, "sec" gives too-short, and "secret1"
            // passes, moving the failure on to Error_1024_Blank. A birth year five years back
            // passes the local checks.
            var rules = new (Action Type, string Message)[]
            {
                (() => { }, AppResources.Error_1011),
                (() => vm.Email = email, AppResources.Error_1012_Blank),
                (() => vm.Password = "sec ret", AppResources.Error_1012_ContainsWhiteSpace),
                (() => vm.Password = "sec", AppResources.Error_1012_TooShort),
                (() => vm.Password = "secret1", AppResources.Error_1024_Blank),
                (() => vm.ZipCode = "10001", AppResources.Error_1025_Blank),
                (() => vm.BirthYear = "90", AppResources.Error_1025_Invalid),
                (() => vm.BirthYear = (DateTime.UtcNow.Year - 5).ToString(), AppResources.Error_GenderNotSpecified),
                (() => Named<ListPicker>(page, "GenderPicker").SelectedItem = AppResources.Register_GenderFemale, AppResources.Error_TermsNotAccepted),
            };
            foreach (var rule in rules)
            {
                // Making the change and running the command in one Ui call keeps other UI-thread
                // work from running between them.
                Ui(() => { rule.Type(); vm.RegisterCommand.Execute(null); });
                Assert.Equal(rule.Message, vm.ErrorMessage);
            }

            // the service refuses a five-year-old
            Ui(() => { vm.AgreeToTerms = true; vm.RegisterCommand.Execute(null); });
            WaitForPage<AgeRestriction>();
            Ui(() => Ixmezo.App.RootFrame.PressBackKey());
            // Assert.Same shows the back key returned to the same page instance, not a rebuilt
            // one.
            Assert.Same(page, WaitForPage<Register>());

            // the user types, leaves the app, and the phone tombstones it
            string[] boxes = { "EnteredEmail", "EnteredZipCode", "EnteredBirthYear" };
            Ui(() =>
            {
                // The stub's SetBinding does nothing, so the controls and the view model are
                // filled separately.
                Named<PhoneTextBox>(page, "EnteredEmail").Text = email;
                Named<PhoneTextBox>(page, "EnteredZipCode").Text = "10001";
                Named<PhoneTextBox>(page, "EnteredBirthYear").Text = "1990";
                Named<CheckBox>(page, "EnteredAgree").IsChecked = true;
            });
            Ui(() => Ixmezo.App.RootFrame.Deactivate());
            Ui(() => Ixmezo.App.RootFrame.Activate(true));
            Register back = WaitForPage<Register>();
            vm = (RegisterViewModel)back.DataContext;
            // A new page instance means the restored text below came from saved state, not from
            // the old controls.
            Assert.NotSame(page, back);
            Assert.Equal(new[] { email, "10001", "1990" }, boxes.Select(n => Named<PhoneTextBox>(back, n).Text));
            Assert.True(Named<CheckBox>(back, "EnteredAgree").IsChecked);
            Assert.True(vm.IsFemale);

            // the fields reach the view model as their bindings carry them; the password is typed again
            Ui(() =>
            {
                // With no bindings evaluated, the test copies each control into the view model
                // itself.
                vm.Email = Named<PhoneTextBox>(back, "EnteredEmail").Text;
                vm.ZipCode = Named<PhoneTextBox>(back, "EnteredZipCode").Text;
                vm.BirthYear = Named<PhoneTextBox>(back, "EnteredBirthYear").Text;
                vm.AgreeToTerms = Named<CheckBox>(back, "EnteredAgree").IsChecked;
                vm.Password = "secret1";
                vm.RegisterCommand.Execute(null);
            });
            WaitForPage<FirstRunLockscreen>();
            WaitForAssociation(email);
            lock (Server.Sync)
            {
                // The service stored what was restored, 1990 and the picker's female choice, not
                // just the on-screen text.
                Assert.Equal(1990, Server.Users[email].BirthYear);
                Assert.Equal("female", Server.Users[email].Gender);
            }

            // The account page shows the new e-mail, not the one set as UserName at the start.
            Assert.Equal(email, ((SettingsViewModel)Open<SettingsAccount>(SettingsAccount.Path.OriginalString).DataContext).UserName);
            Close();
        }

        [Fact]
        public void ForgotPasswordMailsThePasswordAndGoesBack()
        {
            string email = NewAccount();
            Start(SignInPage.Path().OriginalString);
            var signIn = (SignInViewModel)WaitForPage<SignInPage>().DataContext;
            Ui(() => signIn.ForgotPasswordCommand.Execute(null));
            var vm = (ForgotPasswordViewModel)WaitForPage<ForgotPassword>().DataContext;

            Ui(() => vm.RetrieveCommand.Execute(null));
            // A blank e-mail gives the same Error_1011 as a blank username on sign-in.
            Assert.Equal(AppResources.Error_1011, vm.ErrorMessage);
            Ui(() => { vm.Email = email; vm.RetrieveCommand.Execute(null); });

            WaitForPage<SignInPage>();
            // Checked without waiting, since the box is expected to be recorded by the time SignIn
            // is shown again.
            Assert.True(Showed(AppResources.ForgotPassword_PasswordSent));
            lock (Server.Sync)
            {
                Assert.Contains(email, Server.PasswordEmails);
            }

            Close();
        }

        [Fact]
        public void SwitchAccountsAfterItsConfirmSignsOutToSignIn()
        {
            // Qualified because the unqualified name SignIn means the page type brought in by
            // Ixmezo.Views.
            string email = AppDriver.SignIn();
            Start(SettingsAccount.Path.OriginalString);
            var vm = (SettingsViewModel)WaitForPage<SettingsAccount>().DataContext;
            Assert.Equal(email, vm.UserName);

            // Answer is static, so after Cancel it is set back to OK at once; otherwise it would
            // carry into the next box and later tests.
            MessageBox.Answer = MessageBoxResult.Cancel;
            Ui(() => vm.SwitchAccountsCommand.Execute(null));
            Settle();
            MessageBox.Answer = MessageBoxResult.OK;
            Assert.True(Showed(AppResources.Settings_ConfirmSwitchAccountsBody));
            // On Cancel the frame stays on SettingsAccount; the second run below is answered OK.
            Assert.IsType<SettingsAccount>(Ui(() => Ixmezo.App.RootFrame.Content));
            Ui(() => vm.SwitchAccountsCommand.Execute(null));

            WaitForPage<SignInPage>();
            lock (Server.Sync)
            {
                // Switching accounts frees the device on the service and clears the local
                // authentication and association.
                Assert.False(Server.Devices.ContainsKey(HostInformation.PublisherHostId));
            }

            Assert.False(SessionHelper.HasValidAuthentication());
            Assert.False(SessionHelper.IsDeviceAssociated());
            Close();
        }
        [Fact]
        public void ServiceErrorsReachTheUserAsTheViewModelsMapThem()
        {
            AppDriver.SignIn();
            Start(SettingsAccount.Path.OriginalString);
            var account = (SettingsViewModel)WaitForPage<SettingsAccount>().DataContext;

            // a code with the generic message: the service does not know the track asked about
            Open<TrackInformation>(TrackInformation.Path("T0").OriginalString);
            Phone.WaitFor(() => Showed(AppResources.Error_Generic), "the generic message");
            Ui(() => Ixmezo.App.RootFrame.PressBackKey());
            WaitForPage<SettingsAccount>();

            // 1009: the device was freed elsewhere, so signing out finds it not associated
            RadioClient.FreeDevice();
            Ui(() => account.SwitchAccountsCommand.Execute(null));
            var signIn = (SignInViewModel)WaitForPage<SignInPage>().DataContext;
            // The 1009 box is shown, yet the app still lands on SignIn with its local association
            // cleared.
            Assert.True(Showed(AppResources.Error_1009));
            Assert.False(SessionHelper.IsDeviceAssociated());

            // a code with its own message
            Ui(() => signIn.ForgotPasswordCommand.Execute(null));
            var forgot = (ForgotPasswordViewModel)WaitForPage<ForgotPassword>().DataContext;
            // A fresh address has no account, so the service answers with 1029, and the frame
            // stays on ForgotPassword.
            Ui(() => { forgot.Email = RadioClient.NewEmail(); forgot.RetrieveCommand.Execute(null); });
            Phone.WaitFor(() => Showed(AppResources.Error_1029), "the unknown e-mail message");
            Assert.IsType<ForgotPassword>(Ui(() => Ixmezo.App.RootFrame.Content));
            Close();
        }
    }
}
