/*
 * Checks how the app starts in five situations: with the licence check off, with a stored device
 * association and no session, with no association, from a deep link, and with no network. Each
 * test prepares session state through AppDriver and SessionHelper, starts the app, and waits for
 * the page or closing it should end in. Dispose runs after each test and resets the app, flight
 * mode and the device association on both sides, so every test begins from the same state.
 */
using System;
using Ixmezo.Resources;
using Ixmezo.Tests.Agent;
using Ixmezo.Tests.Radio;
using Ixmezo.Views;
using Microsoft.Phone.Net.NetworkInformation;
using RalroZa.Helpers;
using Xunit;

namespace Ixmezo.Tests.App
{
    /// <summary>The app's start: StartUp as the phone host opens it, from the manifest's default page or a link.</summary>
    public class StartTests : IDisposable
    {
        /// <summary>The app closed, the network back, the device freed on the service and in the store, for the tests that follow.</summary>
        public void Dispose()
        {
            AppDriver.Close();
            DeviceNetworkInformation.IsFlightMode = false;
            RadioClient.FreeDevice();
            SessionHelper.SetDeviceNotAssociated();
        }

        [Fact]
        public void TheStartEndsWithTheLicenceMessageAndTheAppClosed()
        {
            AppDriver.SignIn();
            AppDriver.Start(behindLicenceCheck: false);
            Phone.WaitFor(() => AppDriver.IsClosed, "the app closed");
            // Messages are compared whole: the list must hold exactly this one entry, with nothing
            // before the colon and the licence error text after it.
            Assert.Equal(new[] { ": " + AppResources.Error_12 }, AppDriver.Messages);
            AppDriver.Close();
        }

        [Fact]
        public void ALaunchWithAStoredDeviceAssociationSignsInSilentlyAndLandsOnMainPage()
        {
            AppDriver.SignIn();
            string userId = SessionHelper.UserId;
            // Clearing the token and the user id leaves only the device association. Getting the
            // same user id back afterwards shows the sign-in came from that association.
            SessionHelper.ClearAuthenticationInfo();
            SessionHelper.UserId = null;
            AppDriver.Start();
            AppDriver.WaitForPage<MainPage>();
            Assert.Equal(userId, SessionHelper.UserId);
            Assert.NotNull(SessionHelper.UserAuthToken);
        }

        [Fact]
        public void ALaunchWithoutDeviceAssociationLandsOnSignIn()
        {
            SessionHelper.SetDeviceNotAssociated();
            AppDriver.Start();
            AppDriver.WaitForPage<SignIn>();
        }

        [Fact]
        public void ALaunchWithADeepLinkLandsOnItsPageAfterSignIn()
        {
            AppDriver.SignIn();
            // DeepLinkPath wraps the search URI into a start path. Landing on Search with its
            // query value intact shows the link survived the sign-in.
            AppDriver.Start(StartUp.DeepLinkPath(new Uri("/Views/Search.xaml?searchText=jazz", UriKind.Relative)).OriginalString);
            Search search = AppDriver.WaitForPage<Search>();
            Assert.Equal("jazz", AppDriver.Ui(() => search.NavigationContext.QueryString["searchText"]));
        }

        [Fact]
        public void WithNoNetworkStartUpGoesToNoConnectionAfterItsRetries()
        {
            AppDriver.SignIn();
            DeviceNetworkInformation.IsFlightMode = true;
            DateTime started = DateTime.UtcNow;
            AppDriver.Start();
            AppDriver.WaitForPage<NoConnection>();
            // Only a lower bound is checked: reaching NoConnection in under 6 seconds would mean
            // the retries were cut short.
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(6), "three retries two seconds apart");
        }
    }
}
