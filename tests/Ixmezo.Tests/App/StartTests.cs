using System;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Views;
using Microsoft.Phone.Net.NetworkInformation;
using RalroZa.Helpers;
using Xunit;

namespace Ixmezo.Tests.App
{
    /// <summary>The app's start: StartUp as the phone host opens it, from the manifest's default page or a link.</summary>
    public class StartTests
    {
        [Fact]
        public void TheStartEndsWithTheLicenceMessageAndTheAppClosed()
        {
            AppDriver.SignIn();
            AppDriver.Start(behindLicenceCheck: false);
            Phone.WaitFor(() => AppDriver.IsClosed, "the app closed");
            Assert.Equal(new[] { ": " + AppResources.Error_12 }, AppDriver.Messages);
            AppDriver.Close();
        }

        [Fact]
        public void ALaunchWithAStoredDeviceAssociationSignsInSilentlyAndLandsOnMainPage()
        {
            AppDriver.SignIn();
            string userId = SessionHelper.UserId;
            SessionHelper.ClearAuthenticationInfo();
            SessionHelper.UserId = null;
            AppDriver.Start();
            AppDriver.WaitForPage<MainPage>();
            Assert.Equal(userId, SessionHelper.UserId);
            Assert.NotNull(SessionHelper.UserAuthToken);
            AppDriver.Close();
        }

        [Fact]
        public void ALaunchWithoutDeviceAssociationLandsOnSignIn()
        {
            SessionHelper.SetDeviceNotAssociated();
            AppDriver.Start();
            AppDriver.WaitForPage<SignIn>();
            AppDriver.Close();
        }

        [Fact]
        public void ALaunchWithADeepLinkLandsOnItsPageAfterSignIn()
        {
            AppDriver.SignIn();
            AppDriver.Start(StartUp.DeepLinkPath(new Uri("/Views/Search.xaml?searchText=jazz", UriKind.Relative)).OriginalString);
            Search search = AppDriver.WaitForPage<Search>();
            Assert.Equal("jazz", AppDriver.Ui(() => search.NavigationContext.QueryString["searchText"]));
            AppDriver.Close();
        }

        [Fact]
        public void WithNoNetworkStartUpGoesToNoConnectionAfterItsRetries()
        {
            AppDriver.SignIn();
            DeviceNetworkInformation.IsFlightMode = true;
            try
            {
                DateTime started = DateTime.UtcNow;
                AppDriver.Start();
                AppDriver.WaitForPage<NoConnection>();
                Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(6), "three retries two seconds apart");
            }
            finally
            {
                DeviceNetworkInformation.IsFlightMode = false;
                AppDriver.Close();
            }
        }
    }
}
