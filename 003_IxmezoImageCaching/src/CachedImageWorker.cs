/*
 * Maps image source paths to files under Shared/ShellContent in the application's isolated
 * storage, then reads, checks and prunes those files. Every lookup goes through GetCachedFilePath,
 * so IsCached, GetIsoPath and GetCachedImage use the same name for a given source. Nothing here
 * writes the files.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ixmezo.ImageCaching
{
    public class CachedImageWorker
    {
        public static BitmapImage GetCachedImage(string sourcePath)
        {
            var bitmap = new BitmapImage();
            // Any failure, such as a missing file or a blank source that maps to an empty path, is
            // swallowed and returns a BitmapImage with no source set.
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream file = storage.OpenFile(CachedImageWorker.GetCachedFilePath(sourcePath), FileMode.Open, FileAccess.Read))
                    {
                        bitmap.SetSource(file);
                    }
                }
            }
            catch
            {
            }

            return bitmap;
        }

        public static bool IsCached(string imagePath)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string cachedFilePath = GetCachedFilePath(imagePath);
                // A null or whitespace source maps to an empty path, so it is reported as not
                // cached without touching storage.
                if (string.IsNullOrWhiteSpace(cachedFilePath))
                {
                    return false;
                }

                return storage.FileExists(cachedFilePath);
            }
        }
        
        public static string GetIsoPath(string imagePath)
        {
            string isoPath = string.Empty;

            if (CachedImageWorker.IsCached(imagePath))
            {
                // For a cached source this gives a URI such as
                // "isostore:/Shared/ShellContent/cache.123.png"; an uncached source gives an empty
                // string.
                isoPath = @"isostore:/" + GetCachedFilePath(imagePath);
            }

            return isoPath;
        }

        public static void DeleteOldCachedImages()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.DirectoryExists(@"/Shared/ShellContent/"))
                {
                    var files = storage.GetFileNames(@"Shared/ShellContent/");
                    foreach (var file in files)
                    {
                        // Files whose names begin with "Pin" are kept whatever their age; the
                        // others are deleted once their creation time is more than two days before
                        // now.
                        if (!file.StartsWith("Pin"))
                        {
                            var createdDate = storage.GetCreationTime(@"/Shared/ShellContent/" + file);
                            if (createdDate < DateTimeOffset.Now.AddDays(-2))
                            {
                                storage.DeleteFile(@"/Shared/ShellContent/" + file);
                            }
                        }
                    }
                }
            }
        }

        public static string GetCachedFilePath(string sourcePath)
        {
            string cachedFilePath = string.Empty;
            if (!string.IsNullOrWhiteSpace(sourcePath))
            {
                cachedFilePath = @"Shared/ShellContent/cache." + sourcePath.GetHashCode() + Path.GetExtension(sourcePath);
            }

            return cachedFilePath;
        }
    }
}
