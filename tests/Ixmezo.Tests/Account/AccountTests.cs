using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixmezo.Resources;
using Ixmezo.Tests.Radio;
using Ixmezo.ViewModels;
using Microsoft.Phone.Controls;
using RadioService;
using RalroZa.Helpers;
using RalroZa.Models;
using Windows.Phone.System.Analytics;
using Windows.Phone.System.UserProfile;
using Xunit;

namespace Ixmezo.Tests.Account
{
    public class AccountTests
    {
        private static string NewAccount()
        {
            RadioClient.FreeDevice();
            LockScreenManager.IsProvidedByCurrentApplication = false;
            string email = RadioClient.NewEmail();
            RadioClient.Ok<UserCreateUserResponse>(cb => RadioClient.Model.UserCreateUser(email, "secret1", "10001", 1990, "male", false, cb));
            return email;
        }

        private static void WaitForAssociation(string email)
        {
            Ui.WaitFor(() => SessionHelper.GetUserNameForAssociatedDevice() == email, "the device associated");
            lock (Server.Sync)
            {
                Assert.Equal(email, Server.Devices[HostInformation.PublisherHostId].Username);
            }
        }

        [Fact]
        public void SignInChecksTheFieldsAssociatesTheDeviceAndGoesOnOrToTheDeepLink()
        {
            string email = NewAccount();
            Ui.Start();
            var vm = Ui.Open<SignInViewModel>("/Views/SignIn.xaml");

            Ui.Run(() => vm.SignInCommand.Execute(null));
            Assert.Equal(AppResources.Error_1011, vm.ErrorMessage);
            Ui.Run(() => { vm.Username = email; vm.SignInCommand.Execute(null); });
            Assert.Equal(AppResources.Error_1012_Blank, vm.ErrorMessage);
            Ui.Run(() => { vm.Password = "wrong1"; vm.SignInCommand.Execute(null); });
            Ui.WaitFor(() => Ui.Showed(AppResources.Error_1002), "the wrong-password message");
            Assert.True(Ui.Shows("SignIn"));

            Ui.Run(() => { vm.Password = "secret1"; vm.SignInCommand.Execute(null); });
            Ui.Shown<FirstRunLockscreenViewModel>("FirstRunLockscreen");
            WaitForAssociation(email);

            vm = Ui.Open<SignInViewModel>("/Views/SignIn.xaml?deepLink=" + HttpUtility.UrlEncode("/Views/SettingsAdvanced.xaml?clearBackStack=True"));
            Ui.Run(() => { vm.Username = email; vm.Password = "secret1"; vm.SignInCommand.Execute(null); });
            Ui.Shown<SettingsAdvancedViewModel>("SettingsAdvanced");
            Ui.End();
        }

        [Fact]
        public void RegisterShowsEachRuleKeepsTypedFieldsWhileAwayAndSignsTheNewAccountIn()
        {
            RadioClient.FreeDevice();
            LockScreenManager.IsProvidedByCurrentApplication = false;
            string email = RadioClient.NewEmail();
            Ui.Start();
            var vm = Ui.Open<RegisterViewModel>("/Views/Register.xaml");
            Page page = Ui.Page;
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
                (() => Ui.Named<ListPicker>(page, "GenderPicker").SelectedItem = AppResources.Register_GenderFemale, AppResources.Error_TermsNotAccepted),
            };
            foreach (var rule in rules)
            {
                Ui.Run(() => { rule.Type(); vm.RegisterCommand.Execute(null); });
                Assert.Equal(rule.Message, vm.ErrorMessage);
            }

            // the service refuses a five-year-old
            Ui.Run(() => { vm.AgreeToTerms = true; vm.RegisterCommand.Execute(null); });
            Ui.WaitFor(() => Ui.Shows("AgeRestriction"), "the age restriction");
            Ui.Run(() => Ixmezo.App.RootFrame.PressBackKey());
            Ui.WaitFor(() => Ui.Page == page, "back on the form");

            // the user types, leaves the app, and the phone tombstones it
            Ui.Run(() =>
            {
                Ui.Named<PhoneTextBox>(page, "EnteredEmail").Text = email;
                Ui.Named<PhoneTextBox>(page, "EnteredZipCode").Text = "10001";
                Ui.Named<PhoneTextBox>(page, "EnteredBirthYear").Text = "1990";
                Ui.Named<CheckBox>(page, "EnteredAgree").IsChecked = true;
            });
            Ui.Run(() => Ixmezo.App.RootFrame.Deactivate());
            Ui.Run(() => Ixmezo.App.RootFrame.Activate(true));
            Page back = Ui.Page;
            vm = (RegisterViewModel)back.DataContext;
            Assert.NotSame(page, back);
            Assert.Equal(new[] { email, "10001", "1990" }, new[] { "EnteredEmail", "EnteredZipCode", "EnteredBirthYear" }.Select(n => Ui.Named<PhoneTextBox>(back, n).Text));
            Assert.True(Ui.Named<CheckBox>(back, "EnteredAgree").IsChecked);
            Assert.True(vm.IsFemale);

            // the fields reach the view model as their bindings carry them; the password is typed again
            Ui.Run(() =>
            {
                vm.Email = Ui.Named<PhoneTextBox>(back, "EnteredEmail").Text;
                vm.ZipCode = Ui.Named<PhoneTextBox>(back, "EnteredZipCode").Text;
                vm.BirthYear = Ui.Named<PhoneTextBox>(back, "EnteredBirthYear").Text;
                vm.AgreeToTerms = Ui.Named<CheckBox>(back, "EnteredAgree").IsChecked;
                vm.Password = "secret1";
                vm.RegisterCommand.Execute(null);
            });
            Ui.Shown<FirstRunLockscreenViewModel>("FirstRunLockscreen");
            WaitForAssociation(email);
            lock (Server.Sync)
            {
                Assert.Equal(1990, Server.Users[email].BirthYear);
                Assert.Equal("female", Server.Users[email].Gender);
            }

            Ui.End();
        }

        [Fact]
        public void ForgotPasswordMailsThePasswordAndGoesBack()
        {
            string email = NewAccount();
            Ui.Start();
            var signIn = Ui.Open<SignInViewModel>("/Views/SignIn.xaml");
            Ui.Run(() => signIn.ForgotPasswordCommand.Execute(null));
            var vm = Ui.Shown<ForgotPasswordViewModel>("ForgotPassword");

            Ui.Run(() => vm.RetrieveCommand.Execute(null));
            Assert.Equal(AppResources.Error_1011, vm.ErrorMessage);
            Ui.Run(() => { vm.Email = email; vm.RetrieveCommand.Execute(null); });

            Ui.WaitFor(() => Ui.Showed(AppResources.ForgotPassword_PasswordSent) && Ui.Shows("SignIn"), "the sent message, back on sign-in");
            lock (Server.Sync)
            {
                Assert.Contains(email, Server.PasswordEmails);
            }

            Ui.End();
        }

        [Fact]
        public void SwitchAccountsAfterItsConfirmSignsOutToSignIn()
        {
            string email = RadioClient.SignIn();
            RadioClient.Ok<BaseResponse>(cb => RadioClient.Model.AssociateDevice(HostInformation.PublisherHostId, cb));
            SessionManager.Instance.SetDeviceAssociated(email);
            Ui.Start();
            var vm = Ui.Open<SettingsViewModel>("/Views/SettingsAccount.xaml");
            Assert.Equal(email, vm.UserName);

            MessageBox.Answer = MessageBoxResult.Cancel;
            Ui.Run(() => vm.SwitchAccountsCommand.Execute(null));
            MessageBox.Answer = MessageBoxResult.OK;
            Assert.True(Ui.Showed(AppResources.Settings_ConfirmSwitchAccountsBody));
            Assert.True(Ui.Shows("SettingsAccount"));
            Ui.Run(() => vm.SwitchAccountsCommand.Execute(null));

            Ui.Shown<SignInViewModel>("SignIn");
            lock (Server.Sync)
            {
                Assert.False(Server.Devices.ContainsKey(HostInformation.PublisherHostId));
            }

            Assert.False(SessionHelper.HasValidAuthentication());
            Assert.False(SessionHelper.IsDeviceAssociated());
            Ui.End();
        }
    }
}
