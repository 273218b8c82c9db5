/*
 * Resets the app's pinned tiles to their default look. The first active tile is treated as the
 * primary tile. It gets fixed package background images, and its back images are cleared. Every
 * later tile is rebuilt from the station name and art URI carried in its navigation URI, using art
 * rendered by PinMedium and PinSmall or bundled no-art images, and is applied through the UI
 * dispatcher. Exceptions are swallowed per tile, so one bad tile does not stop the rest.
 */
using Microsoft.Phone.Shell;
using RalroZa.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;

namespace Ixmezo.Tiles
{
    public static class All
    {
        private const string NoArtMediumTilePath = "Assets/Tiles/NoArtMedium.png";
        private const string NoArtSmallTilePath = "Assets/Tiles/NoArtSmall.png";

        /// <summary>
        /// Tile payload in push-notification XML form. Passed to the FlipTileData constructor, its
        /// Action="Clear" elements remove both the wide and the normal back background images.
        /// </summary>
        private const string ClearPrimaryTilePushNotification = "<?xml version=\"1.0\"?>" +
            "<wp:Notification xmlns:wp=\"WPNotification\" Version=\"2.0\">" +
            "<wp:Tile Template=\"FlipTile\">" +
            "<wp:WideBackBackgroundImage Action=\"Clear\"></wp:WideBackBackgroundImage>" +
            "<wp:BackBackgroundImage Action=\"Clear\"></wp:BackBackgroundImage>" +
            "</wp:Tile></wp:Notification>";

        /// <summary>
        /// Secondary variant of the clear payload: only the normal back image is cleared, matching
        /// the tile data below, which sets no wide images.
        /// </summary>
        private const string ClearSecondaryTilePushNotification = "<?xml version=\"1.0\"?>" +
            "<wp:Notification xmlns:wp=\"WPNotification\" Version=\"2.0\">" +
            "<wp:Tile Template=\"FlipTile\">" +
            "<wp:BackBackgroundImage Action=\"Clear\"></wp:BackBackgroundImage>" +
            "</wp:Tile></wp:Notification>";

        /// <summary>
        /// The primary tile is reset first inside the same try. If that throws, for example First()
        /// on an empty tile list, the secondary tiles are left untouched and the caller sees no
        /// error.
        /// </summary>
        public static void ResetTileImages()
        {
            try
            {
                UpdatePrimaryTile();
                UpdateSecondaryTiles();
            }
            catch(Exception)
            { }
        }

        private static void UpdatePrimaryTile()
        {
            var bg = new Uri("appdata:/Assets/NewAssets/IxmezoMediumStatic.png");
            var wideBg = new Uri("appdata:/Assets/NewAssets/IxmezoLargeStatic.png");
            var tileData = new FlipTileData
            {
                BackgroundImage = bg,
                WideBackgroundImage = wideBg,
            };

            // Two updates in sequence: the first sets the static front images, and the second
            // applies the clear payload so the flip side is left empty.
            ShellTile.ActiveTiles.First().Update(tileData);
            ShellTile.ActiveTiles.First().Update(new FlipTileData(ClearPrimaryTilePushNotification));
        }

        private static void UpdateSecondaryTiles()
        {
            // Index 0 is the primary tile handled above, so only secondary tiles are visited here.
            foreach (var tile in ShellTile.ActiveTiles.Skip(1))
            {
                try
                {
                    string deepLink;
                    Dictionary<string, string> parameters;
                    Dictionary<string, string> deepLinkParameters;
                    string name = null;
                    string artUri = null;

                    // A tile without a deepLink parameter keeps name and artUri null, which leads
                    // to the no-art images and a null title below.
                    parameters = tile.NavigationUri.ParseQueryString();
                    if (parameters.ContainsKey("deepLink"))
                    {
                        deepLink = parameters["deepLink"];
                        deepLinkParameters = new Uri(deepLink, UriKind.Relative).ParseQueryString();
                        // Dictionary indexers throw on a missing key. A deep link lacking
                        // stationName or stationArtUri therefore lands in the outer catch, and
                        // that tile is skipped.
                        name = deepLinkParameters["stationName"];
                        artUri = deepLinkParameters["stationArtUri"];
                    }

                    // Local copy captured by the queued lambda, so the later update targets this
                    // iteration's tile.
                    var shellTile = tile;

                    // BeginInvoke only queues the work, so exceptions inside the async lambda
                    // never reach the outer catch; the inner try handles them.
                    Deployment.Current.Dispatcher.BeginInvoke(async () =>
                    {
                        try
                        {
                            Uri smallTile, mediumTile;

                            // Rendered art is used only when a URI is present and caching reports
                            // success. A blank URI skips the cache call through short-circuit
                            // evaluation.
                            if (!String.IsNullOrWhiteSpace(artUri) && await RalroZa.Helpers.CachedImageHelper.CacheImageAsync(artUri))
                            {
                                var imagePath = Ixmezo.ImageCaching.CachedImageWorker.GetIsoPath(artUri);
                                var pinMedium = new PinMedium();
                                var pinSmall = new PinSmall();

                                mediumTile = pinMedium.CreateTileImage(imagePath);
                                smallTile = pinSmall.CreateTileImage(imagePath);
                            }
                            else
                            {
                                mediumTile = new Uri(NoArtMediumTilePath, UriKind.Relative);
                                smallTile = new Uri(NoArtSmallTilePath, UriKind.Relative);
                            }

                            var tileData = new FlipTileData()
                            {
                                BackgroundImage = mediumTile,
                                SmallBackgroundImage = smallTile,
                                Title = name,
                                BackTitle = string.Empty,
                            };

                            // As with the primary tile, the clear payload follows the data update.
                            shellTile.Update(tileData);
                            shellTile.Update(new FlipTileData(ClearSecondaryTilePushNotification));
                        }
                        catch (Exception)
                        { }
                    });
                }
                catch(Exception)
                { }
            }
        }

        /// <summary>
        /// Writes one line per call. Example: type "Error", code 5, message "disk" gives
        /// "LOG::Error &lt;current time&gt; Code:5 disk" followed by CRLF. Code 0 drops the Code
        /// part, and an empty message leaves just the newline. Append mode adds to the end of the
        /// file, and any failure is silently ignored.
        /// </summary>
        private static void LogException(string type, int code, string message)
        {
            try
            {
                // get a reference to isolated storage
                // we have to use `using` so that the file stream is closed properly
                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // open a file in isolated storage
                    using (IsolatedStorageFileStream logStream = appStorage.OpenFile("BAPLog", FileMode.Append, FileAccess.Write))
                    {
                        // create a stream writer to write text to the stream
                        using (StreamWriter sw = new StreamWriter(logStream))
                        {
                            string text = String.Format("LOG::{0} {1}", type, DateTime.Now.ToString());

                            if (code != 0)
                                text += String.Format(" Code:{0}", code);

                            if (!String.IsNullOrEmpty(message))
                                text += String.Format(" {0}\r\n", message);
                            else
                                text += "\r\n";

                            // write the string to storage
                            sw.Write(text);
                            // it's a good idea to call Close() once you're finished
                            sw.Close();
                            logStream.Close();
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}
