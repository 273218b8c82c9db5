using System;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Windows.Phone.System.UserProfile;

namespace Ixmezo.LockScreenAgent
{
    /// <summary>
    /// Every public method here catches its own exceptions, so a lock screen failure never reaches
    /// the calling agent.
    /// </summary>
    public class LockScreenHelper
    {
        private const string LockscreenFolder = "Lockscreen";

        /// <summary>
        /// Since it doesn't look like you can remove a lock screen art once set.  This clears
        /// it by setting it to a default image that is set in the application.
        /// </summary>
        public static void ClearLockScreen()
        {
            try
            {
                // When another app provides the lock screen, nothing is changed and no access is
                // requested.
                if (LockScreenManager.IsProvidedByCurrentApplication)
                {
                    //Check we don't already have the default lock screen.
                    if (LockScreen.GetImageUri() != null && LockScreen.GetImageUri().ToString() != @"ms-appx:///BubblesBackground.png")
                    {
                        LockScreen.SetImageUri(new Uri(@"ms-appx:///BubblesBackground.png"));
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // RequestAccess is async void, so this returns before the request completes; the
                // empty catch keeps ClearLockScreen from ever throwing.
                try
                {
                    RequestAccess();
                }
                catch { }
            }
            catch (Exception)
            {
                //If something fails I just leave the current lock screen in place.
            }
        }

        /// <summary>
        /// Access has to be request to allow changing the lock screen image.  I do this each time it gets updated
        /// and just eat the exception.
        /// </summary>
        public async static void RequestAccess()
        {
            // Because this is async void, callers carry on before the request finishes and never
            // see its outcome.
            try
            {
                // request permission first.
                await LockScreenManager.RequestAccessAsync();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Updates the lock screen art.  Since you can't just update the controls in the taskagent I have to render
        /// a control with the values, and save that control as a file to disk.
        /// </summary>
        /// <param name="uriOfImage">The local isolated stored uri of the album artwork</param>
        /// <param name="trackTag">Ixmezo track tag</param>
        /// <param name="title">Song title</param>
        /// <param name="artist">artist name</param>
        /// <param name="album">album name</param>
        /// <param name="station">station name</param>
        public static void UpdateLockScreen(String uriOfImage, String trackTag, String title, String artist, String album, String station)
        {
            try
            {
                if (LockScreenManager.IsProvidedByCurrentApplication)
                {
                    //clean out everything in the lockscreen folder first
                    using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Deleting every older image leaves at most one rendered file in the
                        // folder at a time.
                        if (isf.DirectoryExists(LockscreenFolder))
                        {
                            var files = isf.GetFileNames("Lockscreen/");
                            foreach (string s in files)
                            {
                                // GetFileNames returns bare names, so the folder prefix has to be
                                // added back to form the path.
                                isf.DeleteFile("/Lockscreen/" + s);
                            }
                        }
                        else
                        {
                            isf.CreateDirectory(LockscreenFolder);
                        }
                    }

                    // A new GUID for each update gives every image a distinct path, so the new URI
                    // never equals the previous one.
                    String fileLocation = "/Lockscreen/" + Guid.NewGuid().ToString() + ".jpg";

                    //Clear out the current lock screen.  There appears to be a bug in the APIs where if
                    //the image source is the same (which it will be since it is in the same location), it will
                    //not refresh it.  To fix this I clear the current lock screen before setting it, that forces
                    //it to refresh.
                    ClearLockScreen();

                    //If this track is an ad, I don't set the lock screen
                    if (!GetIsAd(trackTag))
                    {
                        //allocate the LockScreenGenerator (control to be rendered).
                        LockScreenGenerator lockScreen = new LockScreenGenerator();

                        //Check if there is a uri of the image (if not show default placeholder image
                        if (!String.IsNullOrEmpty(uriOfImage))
                        {
                            //Set up the BitmapImage to resize the album artwork down (since this is free I need to minimize the size
                            //I give it to save on memory).
                            var bitmapImage = new BitmapImage();
                            // Decoding at 168 by 168 pixels keeps the bitmap small whatever the
                            // size of the stored artwork.
                            bitmapImage.DecodePixelHeight = 168;
                            bitmapImage.DecodePixelWidth = 168;
                            //The images are stored in Isolated Storage, so I need to get it from isolated storage
                            //and set the source on the BitmapImage.
                            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                // If the file is missing, the BitmapImage gets no source, so the
                                // image area renders empty but the text is still drawn.
                                if (isolatedStorage.FileExists(uriOfImage))
                                {
                                    var fileStream = isolatedStorage.OpenFile(uriOfImage, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                                    using (fileStream)
                                    {
                                        bitmapImage.SetSource(fileStream);
                                    }
                                }
                            }

                            //Set the source of the lockscreen image
                            lockScreen.LockScreenImage.Source = bitmapImage;
                            bitmapImage = null;
                            GC.Collect();
                        }

                        //move text over to the right of the image
                        lockScreen.StackPanelText.Margin = new System.Windows.Thickness(lockScreen.ImageSize, 60, 0, 0);

                        //set the strings
                        lockScreen.TitleText.Text = title;
                        lockScreen.ArtistText.Text = artist;
                        lockScreen.AlbumText.Text = album;
                        lockScreen.StationText.Text = station;

                        //All set so we can take the photo of the control.
                        lockScreen.TakePhoto(fileLocation);

                        //Clean up
                        lockScreen = null;
                        // Nothing here references the control any more, so this collection can
                        // reclaim it before the new URI is set.
                        GC.Collect();

                        //Update the lock screen
                        UpdateCachedLockScreen(fileLocation);

                        GC.Collect();
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // The lock screen keeps whatever ClearLockScreen set, and access is requested for
                // the next update.
                GC.Collect();
                RequestAccess();
            }
            catch (Exception)
            {
                // Falls back to the default image. ClearLockScreen catches its own exceptions, so
                // this cannot throw out of the handler.
                ClearLockScreen();
                GC.Collect();
                //Catch any exceptions and ignore.  If a cover fails, I don't want it to cause the
                //audio agent to crash, which it will if you don't catch an exception.
            }
        }

        /// <summary>
        /// Updates the cached copy.  Lock screen doesn't always update when you update the image (probably
        /// due to this being a background task).
        /// </summary>
        /// <param name="fileLocation"></param>
        private static void UpdateCachedLockScreen(string fileLocation)
        {
            try
            {
                if (LockScreenManager.IsProvidedByCurrentApplication)
                {
                    //make sure that our file is in file it.
                    using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (storageFile.FileExists(fileLocation))
                        {
                            LockScreen.SetImageUri(new Uri(@"ms-appdata:///local/" + fileLocation));
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                RequestAccess();
            }
            catch (Exception)
            {
                //Catch any exceptions and ignore.  If a cover fails, I don't want it to cause the
                //audio agent to crash, which it will if you don't catch an exception.
            }
        }

        /// <summary>
        /// Parses the Ixmezo track tag and figures out if it is an ad
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private static bool GetIsAd(String tag)
        {
            // A null or empty tag counts as not an ad.
            if (!String.IsNullOrEmpty(tag))
            {
                // Split on '|': "abc" has no pipe and counts as an ad; "a|b|c|d|e|True" reads its
                // sixth field as true; two to five fields, or a sixth field that is not a bool,
                // count as not an ad.
                string[] tagParts = tag.Split("|".ToCharArray());
                if (tagParts.Length == 1)
                    return true;

                if (tagParts.Length > 5)
                {
                    bool isAd = false;
                    if (bool.TryParse(tagParts[5], out isAd))
                    {
                        return isAd;
                    }
                }
            }

            return false;
        }
    }
}
