/*
 * Presents one station from a category list and, through its command, creates a station from it
 * and opens playback. Name, StationToken and ArtUrl read straight from the wrapped CategoryStation
 * and raise no change notifications. The play action passes the category station's token to the
 * model's music-token station creation and moves the reply onto the UI thread. On success it
 * refreshes the shared station list and navigates to the now-playing page. An InvalidAuthToken or
 * TimeOutOfSync server error signs the user in and reruns the action; other failures go to the
 * parent's common error handling.
 */
namespace Ixmezo.ViewModels
{
    #region Using Directives

    using System.Windows;
    using System.Windows.Input;

    using Ixmezo.CommandBinding;
    using Ixmezo.Views;

    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Models;

    #endregion

    public class DisplayedCategoryStation : CanNotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Supplies UI operations, sign-in, error handling and the running-operation counter. The
        /// model used for the server call is held separately in Model.
        /// </summary>
        private readonly ViewModelBase parent;

        private ICommand playStationField;

        #endregion

        #region Constructors and Destructors

        public DisplayedCategoryStation(ViewModelBase parent, IIxmezoModel model, CategoryStation station)
        {
            Model = model;
            StationModel = station;
            this.parent = parent;
        }

        #endregion
        #region Public Properties

        public string Name
        {
            get
            {
                return StationModel.Name;
            }
        }

        public string StationToken
        {
            get
            {
                return StationModel.StationToken;
            }
        }

        public string ArtUrl
        {
            get
            {
                return StationModel.ArtUrl;
            }
        }

        /// <summary>
        ///   Gets a command that plays the station identified by the MusicToken.
        /// </summary>
        public ICommand PlayStationCommand
        {
            get
            {
                // The command is created once on first read and reused for every later read.
                return playStationField ?? (playStationField = new DelegateCommand(o => PlayStationAction()));
            }
        }

        #endregion
        #region Properties

        public IIxmezoModel Model { get; set; }

        private CategoryStation StationModel { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returning the name means plain text displays of this item show the station name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Methods

        private void PlayStationAction()
        {
            // Create a new station and navigate to the playback screen.
            parent.RunningOperationCount++;
            // The counter increment comes before this call, and its decrement runs first in the
            // dispatcher callback on every outcome.
            Model.StationCreateStationUsingMusicToken(
                StationModel.StationToken, 
                (ex, station) =>
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        parent.RunningOperationCount--;
                        if (ex == null && station != null)
                        {
                            if (App.AllStationsVm != null)
                            {
                                App.AllStationsVm.Load(station.StationToken);
                            }

                            //// navigate to the new station
                            parent.UiOperations.NavigateTo(NowPlaying.Path(station.StationToken, station.Name, station.ArtUrl));
                            return;
                        }

                        // A ServerResponseException with any other code falls through to common
                        // error handling. So does any other exception, or a null ex with a null
                        // station.
                        if (ex is ServerResponseException)
                        {
                            var serverException = ex as ServerResponseException;

                            if (serverException.Response.Code == ErrorCode.InvalidAuthToken
                                || serverException.Response.Code == ErrorCode.TimeOutOfSync)
                            {
                                // Authenticate the user and try again.
                                parent.RunningOperationCount++;
                                // The sign-in result is not checked. The retry runs after the
                                // counter is rebalanced, and repeated auth failures keep repeating
                                // this loop.
                                parent.SignInUser(
                                    success =>
                                    Deployment.Current.Dispatcher.BeginInvoke(
                                        () =>
                                            {
                                                parent.RunningOperationCount--;
                                                PlayStationAction();
                                            }));
                                return;
                            }
                        }

                        // Otherwise, let user know something unexpected happened.
                        parent.PerformCommonErrorHandling(ex);
                    }));
        }

        #endregion
    }
}
