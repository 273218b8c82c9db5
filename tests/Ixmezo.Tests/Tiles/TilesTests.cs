/*
 * Tests tile image code directly, without driving the app. CacheArt leaves an art file where the
 * image cache keeps it and first clears earlier Pin images, so names from another test cannot
 * match. Pin adds a secondary tile whose link is a MainPage deepLink wrapping a NowPlaying
 * address. JpegSize reads back the width and height of a rendered JPEG, so the tests can check
 * All.ResetTileImages, the PinMedium and PinSmall renderers, and the NowPlayingMedium and
 * NowPlayingLarge renderers.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using Ixmezo.ImageCaching;
using Ixmezo.Tests.LockScreen;
using Ixmezo.Tiles;
using Microsoft.Phone.Shell;
using Xunit;

namespace Ixmezo.Tests.Tiles
{
    public class TilesTests
    {
        /// <summary>
        /// Used only as a cache key: CachedImageWorker maps it to the cached file path and isostore
        /// path.
        /// </summary>
        private const string Art = "http://localhost/art/tiles-station.png";

        /// <summary>The station art as the image cache holds it once the station has played; returns its isostore path.</summary>
        private static string CacheArt()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Created first so GetFileNames has a folder even in a fresh store.
                store.CreateDirectory("Shared/ShellContent");
                foreach (string pin in store.GetFileNames("Shared/ShellContent/Pin*"))
                {
                    store.DeleteFile("Shared/ShellContent/" + pin);
                }

                // Dispose closes the new file at once so later reads can open it.
                store.CreateFile(CachedImageWorker.GetCachedFilePath(Art)).Dispose();
            }

            return CachedImageWorker.GetIsoPath(Art);
        }

        /// <summary>The width and height of the JPEG that a tile image URI points at.</summary>
        private static Tuple<int, int> JpegSize(Uri tileImage)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var image = new MemoryStream())
            {
                // An isostore URI's AbsolutePath is the file's path inside the store.
                store.OpenFile(tileImage.AbsolutePath, FileMode.Open).CopyTo(image);
                return UiThread.JpegSize(image.ToArray());
            }
        }

        private static ShellTile Pin(string name, string artUri)
        {
            // The name also serves as the token; name and art URI are encoded here, and the whole
            // address is encoded again below so it travels as one deepLink value.
            string nowPlaying = "/Views/NowPlaying.xaml?stationToken=" + name + "&stationName=" + HttpUtility.UrlEncode(name) + "&stationArtUri=" + HttpUtility.UrlEncode(artUri) + "&clearBackStack=True";
            var link = new Uri("/Views/MainPage.xaml?deepLink=" + HttpUtility.UrlEncode(nowPlaying), UriKind.Relative);
            ShellTile.Create(link, new FlipTileData { Title = name }, false);
            // A newly created tile is the last in ActiveTiles.
            return ShellTile.ActiveTiles.Last();
        }

        [Fact]
        public void ResetTileImagesGivesStaticAndStationImages()
        {
            CacheArt();
            ShellTile withArt = Pin("Jazz Radio", Art);
            // An empty art URI gives the no-art case.
            ShellTile noArt = Pin("Rock Radio", string.Empty);
            // A back image on the primary tile, which the reset must remove.
            ShellTile.ActiveTiles.First().Update(new FlipTileData { BackBackgroundImage = new Uri("isostore:/Shared/ShellContent/back.jpg") });

            All.ResetTileImages();
            // The reset finishes later, so the test polls up to 10 seconds for both pins to get a
            // BackTitle.
            Assert.True(SpinWait.SpinUntil(() => noArt.Shown.ContainsKey("BackTitle") && withArt.Shown.ContainsKey("BackTitle"), 10000));

            var primary = ShellTile.ActiveTiles.First().Shown;
            Assert.Equal("appdata:/Assets/NewAssets/IxmezoMediumStatic.png", primary["BackgroundImage"].ToString());
            Assert.Equal("appdata:/Assets/NewAssets/IxmezoLargeStatic.png", primary["WideBackgroundImage"].ToString());
            Assert.False(primary.ContainsKey("BackBackgroundImage"));
            // Pin images are named after the cached art file's name without its extension.
            string name = Path.GetFileNameWithoutExtension(CachedImageWorker.GetCachedFilePath(Art));
            Assert.Equal("isostore:/Shared/ShellContent/PinMedium_" + name + ".jpg", withArt.Shown["BackgroundImage"].ToString());
            Assert.Equal("isostore:/Shared/ShellContent/PinSmall_" + name + ".jpg", withArt.Shown["SmallBackgroundImage"].ToString());
            Assert.Equal("Jazz Radio", withArt.Shown["Title"]);
            Assert.Equal("Assets/Tiles/NoArtMedium.png", noArt.Shown["BackgroundImage"].ToString());
            Assert.Equal("Assets/Tiles/NoArtSmall.png", noArt.Shown["SmallBackgroundImage"].ToString());
            // The class has no Dispose, so the test removes its own pins.
            withArt.Delete();
            noArt.Delete();
        }

        [Fact]
        public void PinTileImagesAreRenderedFromTheCachedArtOrThePackage()
        {
            string art = CacheArt();

            // Rendering runs on the UI thread through UiThread.Run.
            Uri medium = UiThread.Run(() => new PinMedium().CreateTileImage(art));
            Uri small = UiThread.Run(() => new PinSmall().CreateTileImage(art));
            Uri noArt = UiThread.Run(() => new PinMedium().CreateTileImage("appdata:/Assets/Tiles/NoArtMedium.png"));

            Assert.Equal(Tuple.Create(210, 210), JpegSize(medium));
            Assert.Equal(Tuple.Create(99, 99), JpegSize(small));
            // A package image gives PinMedium_ plus its file name plus .jpg.
            Assert.Equal("isostore:/Shared/ShellContent/PinMedium_NoArtMedium.jpg", noArt.ToString());
            Assert.Equal(Tuple.Create(210, 210), JpegSize(noArt));
        }

        [Fact]
        public void NowPlayingTileImagesAreRenderedOncePerTrack()
        {
            string art = CacheArt();

            Uri medium = UiThread.Run(() => new NowPlayingMedium().CreateTileImage(art, Art, "Song", "Artist", "Album", "Station"));
            Uri large = UiThread.Run(() => new NowPlayingLarge().CreateTileImage(art, Art, "Song", "Artist", "Album", "Station"));

            Assert.StartsWith("isostore:/Shared/ShellContent/NowPlayingMedium_", medium.ToString());
            Assert.Equal(Tuple.Create(210, 210), JpegSize(medium));
            Assert.Equal(Tuple.Create(432, 210), JpegSize(large));
            // A second call for the same track, with no art and another artist, returns the first
            // image's URI instead of a new one.
            Assert.Equal(large, UiThread.Run(() => new NowPlayingLarge().CreateTileImage(null, Art, "Song", "Other", "Album", "Station")));
        }
    }
}
