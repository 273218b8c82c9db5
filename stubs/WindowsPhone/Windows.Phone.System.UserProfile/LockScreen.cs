// Stand-in for the phone's Windows.Phone.System.UserProfile.LockScreen: the image the lock screen shows, kept
// here and written to the console. The image must be in the app's package (ms-appx:///) or its store
// (ms-appdata:///local/).
using global::System;
using global::System.IO;
using global::System.IO.IsolatedStorage;

namespace Windows.Phone.System.UserProfile
{
    public static class LockScreen
    {
        private static Uri imageUri;

        public static Uri GetImageUri()
        {
            return imageUri;
        }

        public static void SetImageUri(Uri uri)
        {
            if (!LockScreenManager.IsProvidedByCurrentApplication)
            {
                throw new UnauthorizedAccessException("The app is not the lock screen provider.");
            }

            string path = uri.AbsolutePath;
            bool found;
            if (uri.Scheme == "ms-appdata" && path.StartsWith("/local/"))
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    found = store.FileExists(path.Substring("/local/".Length));
                }
            }
            else
            {
                found = uri.Scheme == "ms-appx" && File.Exists(Path.Combine(AppContext.BaseDirectory, path.TrimStart('/')));
            }

            if (!found)
            {
                throw new FileNotFoundException("No lock screen image at " + uri);
            }

            imageUri = uri;
            Console.WriteLine("Lock screen: " + uri);
        }
    }
}
