/*
 * Isolated-storage stream helpers for tile images. GetCachedImageStream maps an image URI to its
 * cached file through CachedImageWorker and opens it for reading; it returns null for an empty
 * URI, a blank mapped name, a missing file or any exception. The two extension methods create or
 * open a file through a retrying wrapper and turn a SecurityException into null, breaking into an
 * attached debugger first. Callers own the returned streams and must dispose them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security;
using System.Threading;
using Ixmezo.ImageCaching;

namespace Ixmezo.Tiles
{
    public static class CachedImageHelper
    {
        private const int ImageRetryCount = 3;

        public static Stream GetCachedImageStream(string uri)
        {
            try
            {
                if (!String.IsNullOrEmpty(uri))
                {
                    using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        var fileName = CachedImageWorker.GetCachedFilePath(uri);

                        if (!String.IsNullOrWhiteSpace(fileName) && isoStore.FileExists(fileName))
                        {
                            return isoStore.OpenFile(fileName, FileMode.Open, FileAccess.Read);
                        }
                    }
                }
            }
            catch(Exception)
            { }

            return null;
        }

        /// <summary>
        /// Also returns null when every attempt fails with an IsolatedStorageException. Exception
        /// types other than that and SecurityException propagate to the caller.
        /// </summary>
        public static Stream TryToCreateImage(this IsolatedStorageFile store, string location)
        {
            try
            {
                return TryStorageOperation(store, s => store.CreateFile(location), ImageRetryCount);
            }
            catch (SecurityException)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return null;
            }
        }

        public static Stream TryToOpenImage(this IsolatedStorageFile store, string location)
        {
            try
            {
                return TryStorageOperation(store, s => store.OpenFile(location, FileMode.Open, FileAccess.Read), ImageRetryCount);
            }
            catch(SecurityException)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return null;
            }
        }

        /// <summary>
        /// Tries up to retries + 1 times, and other exception types propagate. The wait grows with
        /// each retry: retries 3, 2, 1, 0 wait 0, 20, 40, 60 ms. Counts above ImageRetryCount
        /// give negative waits, which are skipped.
        /// </summary>
        private static Stream TryStorageOperation(IsolatedStorageFile store, Func<IsolatedStorageFile, Stream> action, int retries = ImageRetryCount)
        {
            try
            {
                var waitms = (ImageRetryCount - retries) * 20;

                if (waitms > 0)
                    Thread.Sleep(waitms);

                return action(store);
            }
            catch (IsolatedStorageException)
            {
                if (retries == 0)
                    return null;

                // Each failure recurses with one fewer retry. A call starting at 3 sleeps 20, 40
                // and 60 ms before its later attempts, about 120 ms in total, before giving up
                // with null.
                return TryStorageOperation(store, action, retries - 1);
            }
        }
    }
}
