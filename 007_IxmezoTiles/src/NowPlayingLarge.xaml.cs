/*
 * Renders the wide now-playing tile. Station art, song art, and song, artist, album and station
 * text are placed in the control, laid out at 432×210, and captured into a JPEG under
 * /Shared/ShellContent; its isostore URI is returned. The file name comes from a hash of the track
 * details, so a repeat call for the same track returns the existing file's URI without rendering.
 * Station art may come from isolated storage or the app package, while song art is read through
 * CachedImageHelper. An IsolatedStorageException during rendering makes the method return null.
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
    public partial class NowPlayingLarge : UserControl
    {
        /// <summary>
        /// Holds the hash text produced in CreateTileImage, not a real path. Example: hash text
        /// "-12345" has no extension, so TrackFileName becomes
        /// /Shared/ShellContent/NowPlayingLarge_-12345.jpg.
        /// </summary>
        private string trackImagePath;
        private string TrackFileName
        {
            get
            {
                string name = Path.GetFileNameWithoutExtension(trackImagePath);
                return string.Format("/Shared/ShellContent/NowPlayingLarge_{0}.jpg", name);
            }
        }

        public NowPlayingLarge()
        {
            InitializeComponent();
        }

        public Uri CreateTileImage(string stationImagePath, string trackPathUri, string songName, string artistName, string albumName, string stationName)
        {
            // Without a track URI the key mixes all four text fields; null parts concatenate as
            // empty text. With a URI, only the song name and URI count, so a different station or
            // album for the same track reuses the earlier image.
            if (string.IsNullOrWhiteSpace(trackPathUri))
            {
                trackImagePath = (songName + artistName + albumName + stationName).GetHashCode().ToString();
            }
            else
            {
                trackImagePath = (songName + trackPathUri).GetHashCode().ToString();
            }

            // Check to see if the tiles already exists.
            using (IsolatedStorageFile isostore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // An existing file short-circuits everything, so changes to the layout show only
                // for keys not yet rendered.
                if (isostore.FileExists(TrackFileName)) return new Uri("isostore:" + TrackFileName);
            }

            var uri = new Uri("isostore:" + TrackFileName);

            try
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Try to load the chosen station image, and set it as the source of the UI image.
                    if (!String.IsNullOrEmpty(stationImagePath))
                    {
                        // Station art loads only for isostore:/ paths whose file exists, or for
                        // appdata:/ paths. Anything else leaves StationImage as it was.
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
                                    // Decoding at 210 pixels high, the tile height, keeps the
                                    // bitmap no larger than needed.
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

                    var songArtStream = CachedImageHelper.GetCachedImageStream(trackPathUri);

                    // using accepts a null stream and just skips disposal, so a missing song image
                    // needs no special case.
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
                            // After an OutOfMemoryException the stream is closed and rendering
                            // continues without song art set here.
                            if (songArtStream != null)
                            {
                                songArtStream.Close();
                            }
                        }
                    }


                    Song.Text = songName;
                    // Adds a prefix unless it is already there. "Adele" becomes "by Adele", "by
                    // Adele" stays as is, and null or empty sets null. Album works the same way
                    // with "on ".
                    Artist.Text = !String.IsNullOrEmpty(artistName) ? artistName.StartsWith("by ") ? artistName : "by " + artistName : null;
                    Album.Text = !String.IsNullOrEmpty(albumName) ? albumName.StartsWith("on ") ? albumName : "on " + albumName : null;
                    Station.Text = stationName;

                    // Layout runs at the wide tile size before capture, so the WriteableBitmap
                    // sees sized content.
                    Measure(new Size(432, 210));
                    Arrange(new Rect(0, 0, 432, 210));

                    // Save the png as a jpeg to isostore. The URI string is now a path to that file.
                    using (var s = isoStore.TryToCreateImage(TrackFileName))
                    {
                        if (s != null)
                        {
                            // Captures the layout root without a transform. SaveJpeg then writes
                            // it at 432×210, orientation 0, quality 90.
                            var wb = new WriteableBitmap(NowPlayingLargeLayoutRoot, null);

                            // Write out to the jpeg image file
                            wb.SaveJpeg(s, 432, 210, 0, 90);

                            // Attempt to clear up the resource references so the stream can close
                            var bmp = StationImage.Source as BitmapImage;
                            // Detaching both bitmaps before the forced collection lets their
                            // decoded memory be reclaimed once this tile is saved.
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
                // A storage failure gives null instead of a URI, so callers must handle a missing
                // tile image.
                return null;
            }

            return uri;
        }
    }
}
