/*
 * Keeps downloaded images in isolated storage at the path CachedImageWorker derives from each URI.
 * GetCachedImageStream reads a stored copy. CacheImageAsync downloads one with HttpClient and
 * reports success, and CacheImage does the same through HttpWebRequest and a callback. Both
 * writers skip the download when the file already exists and delete a file they began writing if
 * copying fails, so an existing file is taken as a complete copy.
 */
using Microsoft.Phone.BackgroundAudio;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Ixmezo.ImageCaching;

namespace RalroZa.Helpers
{
    public class CachedImageHelper
    {
        /// <summary>
        /// Returns an open read stream that the caller must dispose, or null when the URI is empty,
        /// no path is derived, no file exists or any storage call throws.
        /// </summary>
        public static Stream GetCachedImageStream(string uri)
        {
            try
            {
                if (!string.IsNullOrEmpty(uri))
                {
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        var localFilePath = CachedImageWorker.GetCachedFilePath(uri);

                        if (!string.IsNullOrWhiteSpace(localFilePath) && store.FileExists(localFilePath))
                        {
                            return store.OpenFile(localFilePath, FileMode.Open, FileAccess.Read);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Resolves to true when this call wrote the image or it was already stored; an empty URI,
        /// a blank path, a non-success status or any exception during the download gives false.
        /// </summary>
        public static async Task<bool> CacheImageAsync(string uri)
        {
            bool cached = false;
            if (!string.IsNullOrEmpty(uri))
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var localFilePath = CachedImageWorker.GetCachedFilePath(uri);

                    if (!string.IsNullOrWhiteSpace(localFilePath) && !store.FileExists(localFilePath))
                    {
                        // The Shared and Shared/ShellContent folders are created parent first,
                        // before any file is opened for writing.
                        if (!store.DirectoryExists("Shared"))
                        {
                            store.CreateDirectory("Shared");
                        }

                        if (!store.DirectoryExists("Shared/ShellContent"))
                        {
                            store.CreateDirectory("Shared/ShellContent");
                        }

                        // copying turns true only once the target file is open, so the catch
                        // deletes only a file that this call created.
                        var copying = false;
                        try
                        {
                            using var client = new HttpClient();
                            // A request that takes longer than 10 seconds is cancelled, which
                            // throws into the catch and leaves the result false.
                            client.Timeout = TimeSpan.FromMilliseconds(10000.0);

                            using var response = await client.GetAsync(uri);
                            if (response.IsSuccessStatusCode)
                            {
                                using (var responseStream = await response.Content.ReadAsStreamAsync())
                                {
                                    // FileMode.Create overwrites; if copying fails midway the
                                    // partial file is deleted below, so it never counts as cached.
                                    using (var stream = store.OpenFile(localFilePath, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        copying = true;
                                        await responseStream.CopyToAsync(stream);
                                        await stream.FlushAsync();
                                        stream.Close();
                                    }
                                }

                                // Set only after the stream is flushed and closed, so a failed
                                // copy never reports true.
                                cached = true;
                            }
                        }
                        catch (Exception)
                        {
                            if (copying)
                            {
                                store.DeleteFile(localFilePath);
                            }
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(localFilePath) && store.FileExists(localFilePath))
                    {
                        cached = true;
                    }
                }
            }
            return cached;
        }

        /// <summary>
        /// Invokes callback with the same URI on every path: synchronously when the URI is empty,
        /// the path is blank, the file already exists or the request cannot be created, and through
        /// the UI dispatcher after a download finishes or fails. The callback is not told whether
        /// caching succeeded.
        /// </summary>
        public static void CacheImage(string uri, Action<string> callback)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var localFilePath = CachedImageWorker.GetCachedFilePath(uri);

                    if (!string.IsNullOrWhiteSpace(localFilePath) && !store.FileExists(localFilePath))
                    {
                        if (!store.DirectoryExists("Shared"))
                        {
                            store.CreateDirectory("Shared");
                        }

                        if (!store.DirectoryExists("Shared/ShellContent"))
                        {
                            store.CreateDirectory("Shared/ShellContent");
                        }

                        try
                        {
                            var imageRequest = (HttpWebRequest)WebRequest.Create(uri);
                            // The lambda runs on a background thread when the response arrives, so
                            // it opens its own storage handle instead of using store, which the
                            // outer using has likely disposed by then.
                            imageRequest.BeginGetResponse(result =>
                                {
                                    var copying = false;
                                    try
                                    {
                                        // EndGetResponse throws for failed requests, including
                                        // error HTTP statuses, which sends control to the catch
                                        // below.
                                        var response = imageRequest.EndGetResponse(result);
                                        using (var responseStream = response.GetResponseStream())
                                        {
                                            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                                            {
                                                using (var fileStream = storage.OpenFile(localFilePath, FileMode.Create, FileAccess.ReadWrite))
                                                {
                                                    copying = true;
                                                    responseStream.CopyTo(fileStream);
                                                    fileStream.Close();
                                                }
                                            }

                                            responseStream.Close();
                                        }

                                        // The callback is marshalled to the UI thread because this
                                        // code runs on the request's completion thread.
                                        Deployment.Current.Dispatcher.BeginInvoke(() => callback.Invoke(uri));
                                    }
                                    catch (Exception)
                                    {
                                        // A copy that failed midway leaves no partial file to
                                        // count as cached later.
                                        if (copying)
                                        {
                                            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                                            {
                                                storage.DeleteFile(localFilePath);
                                            }
                                        }

                                        Deployment.Current.Dispatcher.BeginInvoke(() => callback.Invoke(uri));
                                    }
                                },
                                imageRequest);
                        }
                        catch (Exception)
                        {
                            // Here the callback runs on the calling thread, not through the
                            // dispatcher.
                            callback.Invoke(uri);
                        }
                    }
                    else
                    {
                        callback.Invoke(uri);
                    }
                }
            }
            else
            {
                callback.Invoke(uri);
            }
        }

        /// <summary>
        /// Carries the given track through to the callback so the caller can match the finished
        /// image to it.
        /// </summary>
        public static void CacheImage(string imageUri, AudioTrack audioTrack, Action<string, AudioTrack> callback)
        {
            CacheImage(imageUri, uri => callback.Invoke(uri, audioTrack));
        }
    }
}
