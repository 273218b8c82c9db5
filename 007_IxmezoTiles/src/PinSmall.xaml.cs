/*
 * Builds a 99x99 JPEG tile image from a cached image in isolated storage and returns its isostore
 * URI. CreateTileImage stores the source path in imagePath, which PinFileName reads to name the
 * output. If that file already exists, it is reused. Otherwise the image is decoded into BgImage,
 * the control is laid out at 99x99, and PinSmallLayoutRoot is snapshotted to JPEG.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ixmezo.Tiles
{
    public partial class PinSmall : UserControl
    {
        public PinSmall()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Must be set before PinFileName is read, since the name derives from it.
        /// </summary>
        private string imagePath;

        private string PinFileName
        {
            get
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(imagePath);
                // For example, "cache/abc.png" gives "/Shared/ShellContent/PinSmall_abc.jpg";
                // sources with the same file name in different folders map to one pin file.
                return string.Format("/Shared/ShellContent/PinSmall_{0}.jpg", fileName);
            }
        }

        public Uri CreateTileImage(string cachedImagePath)
        {
            imagePath = cachedImagePath;
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // An existing pin file is returned as-is, even if the source image has changed.
                if (!isoStore.FileExists(PinFileName))
                {
                    string location = cachedImagePath.Replace("isostore:/", string.Empty);
                    // A null stream skips rendering, but the URI is still returned.
                    Stream stream = CachedImageHelper.TryToOpenImage(isoStore, location);
                    if (stream != null)
                    {
                        using (stream)
                        {
                            BitmapImage source = new BitmapImage();
                            source.DecodePixelHeight = 99;
                            source.SetSource(stream);
                            BgImage.Source = source;
                        }

                        // Layout runs explicitly so the snapshot has a 99x99 size, since the
                        // control need not be in the visual tree.
                        Measure(new Size(99, 99));
                        Arrange(new Rect(0, 0, 99, 99));

                        using (Stream isoImage = CachedImageHelper.TryToCreateImage(isoStore, PinFileName))
                        {
                            if (isoImage != null)
                            {
                                WriteableBitmap bmp = new WriteableBitmap(PinSmallLayoutRoot, null);
                                // Width 99, height 99, orientation 0, quality 90.
                                bmp.SaveJpeg(isoImage, 99, 99, 0, 90);

                                //ensure file is not locked
                                BitmapImage loadedImage = BgImage.Source as BitmapImage;
                                if (loadedImage != null)
                                {
                                    loadedImage.UriSource = null;
                                    bmp = null;
                                }
                                // Dropping the bitmap references lets the collection below reclaim
                                // them.
                                BgImage.Source = null;

                                //and run gc to clean up bitmaps
                                GC.Collect();

                                isoImage.Close();
                            }
                        }
                    }
                }
            }
            // Built from PinFileName, whether or not a file was written.
            return new Uri("isostore:" + PinFileName, UriKind.RelativeOrAbsolute);
        }
    }
}
