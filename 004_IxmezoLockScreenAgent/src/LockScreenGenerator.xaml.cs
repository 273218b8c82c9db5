using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;

using Windows.Phone.System.UserProfile;

namespace Ixmezo.LockScreenAgent
{
    public partial class LockScreenGenerator : UserControl
    {
        public int ImageSize
        {
            get
            {
                switch (ResolutionHelper.CurrentResolution)
                {
                    case Resolutions.HD720p:
                        return 36;
                    default:
                        return 24;
                }
            }
        }

        public LockScreenGenerator()
        {
            InitializeComponent();
        }

        public void TakePhoto(string lockScreenFilename)
        {
            // Lay out at the fixed 480x800 lock-screen size first, because the snapshot below uses
            // the size from the last layout pass.
            LockScreenLayoutRoot.Measure(new Size(480, 800));
            LockScreenLayoutRoot.Arrange(new Rect(0, 0, 480, 800));

            WriteableBitmap lockScreenCover = new WriteableBitmap(LockScreenLayoutRoot, null);

            // Any save error is swallowed so the cleanup below still runs; a partly written file is
            // deleted, so the caller does not set it as the lock screen.
            try
            {
                // for windows phone 7.8 or upper versions we need saving background image to ISF storage
                // and saved background image can be accessed from a phone
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(lockScreenFilename,
                    FileMode.Create, FileAccess.Write, isf))
                {
                    // Quality 60 of 100, written over any earlier file.
                    lockScreenCover.SaveJpeg(fileStream, 480, 800, 0, 60);
                }
            }
            catch
            {
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isf.FileExists(lockScreenFilename))
                        isf.DeleteFile(lockScreenFilename);
                }
            }

            lockScreenCover = null;
            // Clearing image sources and collapsing the layout lets the bitmaps be reclaimed by
            // the collection below.
            LockScreenImage.Source = null;
            Image.Source = null;
            PlaceholderImage.Source = null;
            LockScreenLayoutRoot.Measure(new Size(0, 0));
            LockScreenLayoutRoot.Arrange(new Rect(0, 0, 0, 0));

            System.GC.Collect();
        }
    }
}
