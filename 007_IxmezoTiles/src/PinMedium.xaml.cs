/*
 * Renders the medium pinned-station tile. A background image is drawn into a 210×210 layout,
 * captured as a JPEG under /Shared/ShellContent, and referenced by an isostore URI. The output
 * name comes from the source image's file name, and an existing file is reused without rendering.
 * Background art comes from isolated storage, loaded by IsIsoStoreImage as a side effect of the
 * check in CreateTileImage, or from the app package for appdata:/ paths.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace Ixmezo.Tiles
{
    public partial class PinMedium : UserControl
    {
        private string imagePath;
        private string PinFileName
        {
            get
            {
                // Example: "isostore:/Images/abc.png" gives name "abc" and file
                // /Shared/ShellContent/PinMedium_abc.jpg. A blank name breaks into an attached
                // debugger but still yields "PinMedium_.jpg".
                var name = Path.GetFileNameWithoutExtension(imagePath);

                if (string.IsNullOrWhiteSpace(name) && Debugger.IsAttached)
                    Debugger.Break();

                return string.Format("/Shared/ShellContent/PinMedium_{0}.jpg", name);
            }
        }

        public PinMedium()
        {
            InitializeComponent();
            // Lets bindings in the XAML resolve against the control's own members.
            this.DataContext = this;
        }

        public Uri CreateTileImage(string cachedImagePath)
        {
            imagePath = cachedImagePath;

            // Check to see if the tile already exists.
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isoStore.FileExists(PinFileName))
                {
                    // Order matters: IsIsoStoreImage runs first. For any non-blank path not
                    // starting with appdata:/, it loads that image and returns true, ending the
                    // condition. Only appdata:/ paths reach the package branch.
                    if (!string.IsNullOrWhiteSpace(cachedImagePath)
                        && !IsIsoStoreImage(cachedImagePath, isoStore)
                        && cachedImagePath.StartsWith("appdata:/"))
                    {
                        var resource = Application.GetResourceStream(new Uri(cachedImagePath.Replace("appdata:/", string.Empty), UriKind.Relative));
                        var bg = new BitmapImage();
                        bg.DecodePixelHeight = 210;
                        bg.SetSource(resource.Stream);
                        resource.Stream.Close();
                        BgImage.Source = bg;
                    }

                    // Layout at the tile size must happen before the WriteableBitmap capture.
                    Measure(new Size(210, 210));
                    Arrange(new Rect(0, 0, 210, 210));

                    // Save the png as a jpeg to isostore. The URI string is now a path to that file.
                    using (var s = isoStore.TryToCreateImage(PinFileName))
                    {
                        if (s != null)
                        {
                            var wb = new WriteableBitmap(PinMediumLayoutRoot, null);

                            // Write out to the jpeg image file
                            wb.SaveJpeg(s, 210, 210, 0, 90);

                            // Attempt to clear up the resource references so the stream can close
                            var bmp = BgImage.Source as BitmapImage;

                            if (bmp != null)
                            {
                                bmp.UriSource = null;
                                wb = null;
                            }

                            // Releasing the background source and forcing a collection frees the
                            // decoded bitmap after the save.
                            BgImage.Source = null;

                            // The image bitmaps will not dispose, so collect now
                            GC.Collect();

                            s.Close();
                        }
                    }
                }
            }

            // The same URI is returned whether the image was just rendered or already existed.
            return new Uri("isostore:" + PinFileName);
        }

        private bool IsIsoStoreImage(string cachedImagePath, IsolatedStorageFile store)
        {
            // Blank and appdata:/ paths are reported as not isostore, leaving them to the package
            // branch in CreateTileImage.
            if (string.IsNullOrWhiteSpace(cachedImagePath) || cachedImagePath.StartsWith("appdata:/")) return false;

            var location = cachedImagePath;

            if (location.StartsWith("isostore:/"))
            {
                location = location.Replace("isostore:/", string.Empty);
            }

            // Normalizes to a rooted path: "isostore:/Images/a.png" becomes "Images/a.png", then
            // "/Images/a.png".
            if (!location.StartsWith("/")) location = "/" + location;

            // Try to load the cached image and use that.
            var stream = store.TryToOpenImage(location);

            if (stream != null)
            {
                using (stream)
                {
                    var bg = new BitmapImage();
                    bg.DecodePixelHeight = 210;
                    bg.SetSource(stream);
                    BgImage.Source = bg;
                }
            }

            // Returns true even when the file could not be opened. True means only that the path
            // is not a package path, and BgImage keeps its previous source in that case.
            return true;
        }
    }
}
