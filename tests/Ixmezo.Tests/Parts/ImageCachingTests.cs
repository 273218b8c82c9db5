/*
 * Checks how CachedImageWorker names cached images and which old files it purges. The first test
 * ties the cached name to the URL's string hash and shows that a blank URL has no path and is not
 * cached. The second backdates files on disk through the store's root folder and expects only the
 * old files with the cache prefix to go.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Ixmezo.ImageCaching;
using Xunit;

namespace Ixmezo.Tests.Parts
{
    public class ImageCachingTests
    {
        [Fact]
        public void CachedFilePathIsInShellContentWithTheImageExtension()
        {
            string path = CachedImageWorker.GetCachedFilePath("http://localhost/art/abc.jpg");

            // String hash codes vary between runs in .NET, so the expected name is computed in the
            // same process rather than written out.
            Assert.Equal("Shared/ShellContent/cache." + "http://localhost/art/abc.jpg".GetHashCode() + ".jpg", path);
            Assert.Equal(string.Empty, CachedImageWorker.GetCachedFilePath(" "));
            Assert.False(CachedImageWorker.IsCached(" "));
        }

        [Fact]
        public void DeleteOldCachedImagesPurgesOldFilesButKeepsPinnedAndNewOnes()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.CreateDirectory("Shared/ShellContent");
                // An old and a new cache file, plus an old file without the cache prefix that must
                // survive.
                foreach (string name in new[] { "cache.old.jpg", "cache.new.jpg", "PinOld.jpg" })
                {
                    storage.CreateFile("Shared/ShellContent/" + name).Dispose();
                }

                // The store's API cannot set creation times, so its non-public root folder is read
                // by reflection to reach the real files.
                string root = (string)typeof(IsolatedStorageFile).GetProperty("RootDirectory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(storage);
                foreach (string name in new[] { "cache.old.jpg", "PinOld.jpg" })
                {
                    // Both files are backdated three days. The new cache file keeps its current
                    // time.
                    File.SetCreationTime(Path.Combine(root, "Shared/ShellContent", name), DateTime.Now.AddDays(-3));
                }

                CachedImageWorker.DeleteOldCachedImages();

                Assert.False(storage.FileExists("Shared/ShellContent/cache.old.jpg"));
                Assert.True(storage.FileExists("Shared/ShellContent/cache.new.jpg"));
                // The old pinned file stays because it lacks the cache prefix, not because of its
                // age.
                Assert.True(storage.FileExists("Shared/ShellContent/PinOld.jpg"));
            }
        }
    }
}
