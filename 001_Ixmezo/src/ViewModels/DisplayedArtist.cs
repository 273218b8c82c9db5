namespace Ixmezo.ViewModels
{
    using System;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Input;
    using Ixmezo.CommandBinding;
    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Models;

    /// <summary>
    /// The displayed artist.
    /// </summary>
    public class DisplayedArtist : CanNotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether a station was created based on an artist.
        /// </summary>
        public static event Action<DisplayedArtist> ArtistStationPlayed = s => { };

        /// <summary>
        /// The parent.
        /// </summary>
        private readonly ViewModelBase parent;

        /// <summary>
        /// The music token.
        /// </summary>
        private string musicTokenField;

        /// <summary>
        /// The play artist command.
        /// </summary>
        private ICommand playArtistField;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayedArtist"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="model">
        /// The model.
        /// </param>
        /// <param name="artist">
        /// The artist.
        /// </param>
        public DisplayedArtist(ViewModelBase parent, IIxmezoModel model, string artist)
        {
            this.Model = model;
            this.Artist = artist;
            this.parent = parent;
        }

        /// <summary>
        /// Gets or sets Artist.
        /// </summary>
        public string Artist { get; set; }

        /// <summary>
        /// Gets or sets MusicToken.
        /// </summary>
        public string MusicToken
        {
            get
            {
                return this.musicTokenField;
            }

            set
            {
                this.musicTokenField = value;
                this.OnPropertyChanged("MusicToken");
            }
        }

        /// <summary>
        /// Gets the play artist command.
        /// </summary>
        public ICommand PlayArtistCommand
        {
            get
            {
                return this.playArtistField ?? (this.playArtistField =
                    new DelegateCommand(param =>
                    {
                        // The event fires as soon as the search starts, before any station is
                        // created or navigation happens.
                        this.PlayArtist();
                        ArtistStationPlayed(this);
                    }));
            }
        }

        /// <summary>
        /// Gets or sets Model.
        /// </summary>
        public IIxmezoModel Model { get; set; }

 

        public override string ToString()
        {
            return this.Artist;
        }

        /// <summary>
        /// Create a station based on an artist (by doing a music search, perform exact match on the artist name).
        /// </summary>
        private void PlayArtist()
        {
            // Ignored while the parent has any operation running, so repeated taps do not start
            // parallel searches.
            if (this.parent.RunningOperationCount == 0)
            {
                this.parent.RunningOperationCount++;
                int count = 0;

                this.Model.MusicSearch(this.Artist, (exception, resp, term) =>
                   {
                       if (resp != null)
                       {
                           // Names are compared without case. The token of the last matching
                           // artist is kept, and count records how many matched.
                           for (int i = 0; i < resp.Result.Artists.Length; i++)
                           {
                               if (resp.Result.Artists[i].ArtistName.ToLower() == this.Artist.ToLower())
                               {
                                   this.MusicToken = resp.Result.Artists[i].MusicToken;
                                   
                                   count++;
                               }
                           }

                           // Only one unambiguous match creates a station directly.
                           if (count == 1)
                           {
                               // The creation holds its own count, which its reply lowers.
                               this.parent.RunningOperationCount++;
                               this.parent.Model.StationCreateStationUsingMusicToken(this.MusicToken, (ex, station) =>
                               {
                                   Deployment.Current.Dispatcher.BeginInvoke(() =>
                                   {
                                       this.parent.RunningOperationCount--;
                                       if (ex == null && station != null)
                                       {
                                           if (App.AllStationsVm != null)
                                           {
                                               // The new station is loaded into the station list
                                               // before opening Now Playing.
                                               App.AllStationsVm.Load(station.StationToken);
                                           }

                                           this.parent.UiOperations.NavigateTo(
                                               Views.NowPlaying.Path(station.StationToken, station.Name, station.ArtUrl));
                                           return;
                                       }

                                       if (ex is ServerResponseException)
                                       {
                                           if ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken || (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync) 
                                           {
                                               // After signing in, PlayArtist runs again. The count
                                               // is lowered first so that the zero-count check at
                                               // the top lets it through.
                                               this.parent.RunningOperationCount++;
                                               this.parent.SignInUser(success => Deployment.Current.Dispatcher.BeginInvoke(() =>
                                               {
                                                   this.parent.RunningOperationCount--;
                                                   this.PlayArtist();
                                                   return;
                                               }));
                                               return;
                                           }
                                       }

                                       this.parent.PerformCommonErrorHandling(ex);
                                   });
                               });
                           }

                           // With no match or several matches, the user goes to the search page
                           // for the artist name.
                           if (count != 1)
                           {
                               this.parent.NowNavigateTo(
                                   Views.Search.Path(this.Artist));
                           }
                       }

                       // Reached after every search reply, whichever branch ran above, including
                       // when resp is null.
                       this.parent.RunningOperationCount--;
                       if (exception != null)
                       {
                           this.parent.PerformCommonErrorHandling(exception);
                       }

                       return;
                   });
            }
        }
    }
}
