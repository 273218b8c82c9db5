/*
 * Renders the square now-playing tile at 210×210. The layout is filled with station art, song art
 * and the track's text fields, then captured into a JPEG under /Shared/ShellContent whose isostore
 * URI is returned. A hash of the track details names the file, and an existing file is returned at
 * once without rendering. Station art is read from isolated storage or the app package; song art
 * comes through CachedImageHelper. An IsolatedStorageException while rendering yields null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Ixmezo.Tiles
{

    public partial class NowPlayingMedium : UserControl
    {
        /// <summary>
        /// Stores hash text such as "987", not a path, which TrackFileName turns into
        /// /Shared/ShellContent/NowPlayingMedium_987.jpg.
        /// </summary>
        private string trackImagePath;
        private string TrackFileName
        {
            get
            {
                string name = Path.GetFileNameWithoutExtension(trackImagePath);
                return string.Format("/Shared/ShellContent/NowPlayingMedium_{0}.jpg", name);
            }
        }

        public NowPlayingMedium()
        {
            InitializeComponent();
        }

        public Uri CreateTileImage(string stationImagePath, string trackPathUri, string songName, string artistName, string albumName, string stationName)
        {
            // Key choice: with no track URI all four text fields are hashed together. Otherwise
            // only song name and track URI are hashed, so station or album changes alone do not
            // force a new image.
            if (string.IsNullOrWhiteSpace(trackPathUri))
            {
                trackImagePath = (songName + artistName + albumName + stationName).GetHashCode().ToString();
            }
            else
            {
                trackImagePath = (songName + trackPathUri).GetHashCode().ToString();
            }

            string uriResult;

            // Check to see if the tiles already exists.
            using (IsolatedStorageFile isostore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The URI string is built once here and shared by the early return and the final
                // return, so both point at the same file.
                uriResult = "isostore:" + TrackFileName;
                if (isostore.FileExists(TrackFileName)) return new Uri(uriResult);
            }

            var uri = new Uri(uriResult);

            try
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {

                    // Try to load the chosen station image, and set it as the source of the UI image.
                    if (!String.IsNullOrEmpty(stationImagePath))
                    {
                        // The isostore:/ prefix is stripped before the existence check. Paths with
                        // neither handled prefix leave StationImage unchanged.
                        if (stationImagePath.StartsWith("isostore:/") && isoStore.FileExists(stationImagePath.Replace("isostore:/", string.Empty)))
                        {
                            // grab stationImagePath, remove leading 'isolastore:/' and then check for null
                            var imgpath = stationImagePath.Replace("isostore:/", string.Empty);
                            var stream = isoStore.TryToOpenImage(imgpath);

                            if (stream != null)
                            {
                                using (stream)
                                {
                                    var stationArt = new BitmapImage();
                                    // Decoding at the tile's 210-pixel height limits the bitmap's
                                    // memory.
                                    stationArt.DecodePixelHeight = 210;
                                    stationArt.SetSource(stream);
                                    StationImage.Source = stationArt;
                                }
                            }
                        }
                        else if (stationImagePath.StartsWith("appdata:/"))
                        {
                            var resource = Application.GetResourceStream(new Uri(stationImagePath.Replace("appdata:/", string.Empty), UriKind.Relative));
                            var stationArt = new BitmapImage();
                            stationArt.DecodePixelHeight = 210;
                            stationArt.SetSource(resource.Stream);
                            resource.Stream.Close();
                            StationImage.Source = stationArt;
                        }
                    }

                    // Returns null for a null or empty URI or an uncached image. The using below
                    // tolerates null.
                    var songArtStream = CachedImageHelper.GetCachedImageStream(trackPathUri);

                    using (songArtStream)
                    {
                        try
                        {
                            if (songArtStream != null)
                            {
                                var songArt = new BitmapImage();
                                songArt.DecodePixelHeight = (int)SongImage.Height;
                                songArt.SetSource(songArtStream);
                                SongImage.Source = songArt;
                                songArt = null;
                                songArtStream.Close();
                            }
                        }
                        catch (OutOfMemoryException) //out of memory exception happens here.
                        {
                            if (songArtStream != null)
                            {
                                songArtStream.Close();
                            }
                        }
                    }


                    Song.Text = songName;
                    // Example: "Queen" shows as "by Queen", an already prefixed "by Queen" is
                    // kept, and null or empty clears the text. Album gets "on " the same way.
                    Artist.Text = !String.IsNullOrEmpty(artistName) ? artistName.StartsWith("by ") ? artistName : "by " + artistName : null;
                    Album.Text = !String.IsNullOrEmpty(albumName) ? albumName.StartsWith("on ") ? albumName : "on " + albumName : null;
                    Station.Text = stationName;

                    // Sizes the control to the square tile before capture, so the bitmap holds
                    // laid-out content.
                    Measure(new Size(210, 210));
                    Arrange(new Rect(0, 0, 210, 210));

                    // Save the png as a jpeg to isostore. The URI string is now a path to that file.
                    using (var s = isoStore.TryToCreateImage(TrackFileName))
                    {
                        if (s != null)
                        {
                            // Snapshot of the layout root with no transform, written at 210×210,
                            // orientation 0, quality 90.
                            var wb = new WriteableBitmap(NowPlayingMediumLayoutRoot, null);

                            // Write out to the jpeg image file
                            wb.SaveJpeg(s, 210, 210, 0, 90);

                            // Attempt to clear up the resource references so the stream can close
                            var bmp = StationImage.Source as BitmapImage;
                            // Clearing image sources and forcing a collection releases decoded
                            // bitmap memory after the save.
                            if (bmp != null) bmp.UriSource = null;

                            StationImage.Source = null;

                            bmp = SongImage.Source as BitmapImage;

                            if (bmp != null)
                            {
                                bmp.UriSource = null;
                                wb = null;
                            }

                            SongImage.Source = null;

                            // The image bitmaps will not dispose, so collect now
                            GC.Collect();

                            s.Close();
                        }
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                // Storage failures return null rather than a URI to a file that may not exist.
                return null;
            }

            return uri;
        }
    }
}
