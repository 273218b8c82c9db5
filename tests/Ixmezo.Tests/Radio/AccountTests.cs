/*
 * Exercises the client's account calls against the replacement service that RadioClient starts:
 * creating an account, password sign-in, device association and device sign-in, the session kept
 * in isolated storage, and the password email. Most tests sign a fresh account in through the
 * static RadioClient helpers. There, Ok asserts that a call answered without error within 30
 * seconds, and Refused gives back the service's error code.
 */
using Microsoft.AppStudio.Phone;
using RadioService;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Windows.Phone.System.Analytics;
using Xunit;
using static Ixmezo.Tests.Radio.RadioClient;

namespace Ixmezo.Tests.Radio
{
    public class AccountTests
    {
        [Fact]
        public void CreateAccountAnswersItsSessionAndATakenEmailIsRefused()
        {
            string email = NewEmail();
            UserCreateUserResponse created = Ok<UserCreateUserResponse>(cb => Model.UserCreateUser(email, "secret1", "10001", 1990, "male", true, cb));

            Assert.Equal("ok", created.Status);
            Assert.False(string.IsNullOrEmpty(created.Result.UserAuthToken));
            // The same address with a different password and details is still refused, so the test
            // expects accounts to be unique by email alone.
            Assert.Equal(ErrorCode.UsernameAlreadyExists, Refused<UserCreateUserResponse>(cb => Model.UserCreateUser(email, "other1", "10001", 1980, "female", false, cb)));
        }

        [Fact]
        public void SignInWithPasswordAndAWrongPasswordIsRefused()
        {
            string email = SignIn();

            Assert.True(SessionHelper.HasValidAuthentication());
            Assert.Contains(SessionHelper.DeviceID, Server.DeviceModels);
            Assert.Equal(4, SessionHelper.VersionNumber.WindowsAppStore.Split('.').Length);
            Assert.Equal(ErrorCode.InvalidLogin, Refused<UserLoginResponse>(cb => Model.AuthUserLogin(email, "wrong1", cb)));
        }

        [Fact]
        public void AssociatedDeviceSignsInUntilDisassociated()
        {
            SignIn();
            string device = HostInformation.PublisherHostId;

            Assert.Equal("ok", Ok<BaseResponse>(cb => Model.AssociateDevice(device, cb)).Status);
            Assert.Equal(SessionHelper.UserId, Ok<UserLoginResponse>(cb => Model.AuthDeviceLogin(device, cb)).Result.UserId);
            Assert.Equal("ok", Ok<BaseResponse>(cb => Model.DisassociateDevice(device, cb)).Status);
            // Once the device is disassociated, the same device id can no longer sign in.
            Assert.Equal(ErrorCode.DeviceNotFound, Refused<UserLoginResponse>(cb => Model.AuthDeviceLogin(device, cb)));
        }

        [Fact]
        public void EnsureUserLoggedInSignsTheAssociatedDeviceInAndStoresTheSession()
        {
            string email = SignIn();
            string userId = SessionHelper.UserId;
            // The device is associated on the service and marked locally, then the stored token
            // and user id are dropped, so EnsureUserLoggedIn can only succeed by signing in
            // through the device.
            Ok<BaseResponse>(cb => Model.AssociateDevice(HostInformation.PublisherHostId, cb));
            SessionManager.Instance.SetDeviceAssociated(email);
            SessionHelper.ClearAuthenticationInfo();
            SessionHelper.UserId = null;

            Assert.True(SessionHelper.EnsureUserLoggedIn(Model).Result);
            Assert.Equal(userId, SessionHelper.UserId);
            Assert.Equal(email, IsolatedStorageService.Instance.Read<string>("DeviceAssociated.txt"));
            // The stored token file must hold the new token followed by a pipe and further text.
            Assert.StartsWith(SessionHelper.UserAuthToken + "|", IsolatedStorageService.Instance.Read<string>("authenticationToken.txt"));

            // With the local mark removed, SignInUserAsync is expected to fail even though the
            // service still knows the device; the device is then freed for later tests.
            SessionManager.Instance.SetDeviceNotAssociated();
            Assert.False(SessionHelper.SignInUserAsync(Model).Result);
            Ok<BaseResponse>(cb => Model.DisassociateDevice(HostInformation.PublisherHostId, cb));
        }

        [Fact]
        public void EmailPasswordForAnAccountAndNotForAnUnknownAddress()
        {
            string email = SignIn();

            Assert.Equal("ok", Ok<UserEmailPasswordResponse>(cb => Model.UserEmailPassword(email, cb)).Status);
            Assert.Contains(email, Server.PasswordEmails);
            Assert.Equal(ErrorCode.UserNotFound, Refused<UserEmailPasswordResponse>(cb => Model.UserEmailPassword(NewEmail(), cb)));
        }
    }
}
