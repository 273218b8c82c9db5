/*
 * Adapts a media library artist for display: its name goes to the DisplayedArtist base, and it
 * adds album art that raises a change notification when replaced.
 */
namespace Ixmezo.ViewModels
{
    #region Using Directives

    using System.Windows.Media.Imaging;

    using Microsoft.Xna.Framework.Media;

    using RalroZa;

    #endregion

    public class DisplayedLibraryArtist : DisplayedArtist
    {
        #region Constructors and Destructors

        /// <summary>
        /// artist and its Name are dereferenced here, so both must be non-null. albumArt is stored
        /// as given.
        /// </summary>
        public DisplayedLibraryArtist(ViewModelBase parent, IIxmezoModel model, Artist artist, BitmapImage albumArt)
            : base(parent, model, artist.Name.ToString())
        {
            AlbumArt = albumArt;
        }

        #endregion

        #region Public Properties

        public BitmapImage AlbumArt
        {
            get
            {
                return albumArt;
            }

            set
            {
                albumArt = value;
                OnPropertyChanged("AlbumArt");
            }
        }

        #endregion

        #region Fields

        private BitmapImage albumArt;

        #endregion
    }
}
