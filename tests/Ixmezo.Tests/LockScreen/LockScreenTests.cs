/*
 * Checks that LockScreenHelper draws the playing track onto the lock screen, draws nothing for an
 * ad, and falls back to the bubbles image when cleared. Update prepares an empty art file in the
 * shared shell content folder, runs UpdateLockScreen on the UI thread with a given track tag, and
 * returns the names of the files then in the Lockscreen folder. Each test checks those files
 * together with the URI the lock screen reports.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Ixmezo.LockScreenAgent;
using Windows.Phone.System.UserProfile;
using PhoneLockScreen = Windows.Phone.System.UserProfile.LockScreen;
using Xunit;

namespace Ixmezo.Tests.LockScreen
{
    public class LockScreenTests
    {
        /// <summary>
        /// The lock screen URI expected whenever no drawn image is in place.
        /// </summary>
        private const string Bubbles = "ms-appx:///BubblesBackground.png";

        public LockScreenTests()
        {
            // xUnit builds a new instance for each test, so every test starts with the app as the
            // provider. The access test undoes this itself.
            LockScreenManager.IsProvidedByCurrentApplication = true;
        }

        private static string[] Update(string trackTag)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // CreateDirectory does not fail when the folder already exists, and CreateFile
                // replaces an existing file, so Update can run twice in a test.
                store.CreateDirectory("Shared/ShellContent");
                store.CreateFile("Shared/ShellContent/cache.art.jpg").Dispose();
                UiThread.Run(() =>
                {
                    LockScreenHelper.UpdateLockScreen("Shared/ShellContent/cache.art.jpg", trackTag, "Song", "Artist", "Album", "Station");
                    return 0;
                });
                return store.GetFileNames("Lockscreen/");
            }
        }

        [Fact]
        public void PlayingTrackIsRenderedToTheLockScreen()
        {
            Update("a|b|c|d|e|false");
            // Two updates leaving a single file shows the second image replaces the first instead
            // of adding to it.
            string[] files = Update("a|b|c|d|e|false");

            string file = Assert.Single(files);
            // The lock screen must point at that one file inside the app's local data.
            Assert.Equal("ms-appdata:///local//Lockscreen/" + file, PhoneLockScreen.GetImageUri().ToString());
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var image = new MemoryStream())
            {
                store.OpenFile("Lockscreen/" + file, FileMode.Open).CopyTo(image);
                // The stored JPEG must be 480 wide and 800 high, as read from its frame header.
                Assert.Equal(Tuple.Create(480, 800), UiThread.JpegSize(image.ToArray()));
            }
        }

        [Fact]
        public void AdIsNotDrawnAndLeavesTheDefaultImage()
        {
            Update("a|b|c|d|e|false");

            // After the song's image was in place, an ad update leaves the folder empty and the
            // lock screen back on the default image.
            Assert.Empty(Update("ad"));
            Assert.Equal(Bubbles, PhoneLockScreen.GetImageUri().ToString());
        }

        [Fact]
        public void ClearLockScreenGoesBackToTheDefaultImage()
        {
            Update("a|b|c|d|e|false");

            LockScreenHelper.ClearLockScreen();

            Assert.Equal(Bubbles, PhoneLockScreen.GetImageUri().ToString());
        }

        [Fact]
        public void RequestAccessMakesTheAppTheProviderWhenTheUserAgrees()
        {
            // The same RequestAccess call is made twice and only the user's answer differs, so the
            // provider state follows that answer.
            LockScreenManager.IsProvidedByCurrentApplication = false;
            LockScreenManager.UserAnswer = LockScreenRequestResult.Denied;
            LockScreenHelper.RequestAccess();
            Assert.False(LockScreenManager.IsProvidedByCurrentApplication);

            LockScreenManager.UserAnswer = LockScreenRequestResult.Granted;
            LockScreenHelper.RequestAccess();
            Assert.True(LockScreenManager.IsProvidedByCurrentApplication);
        }
    }
}
