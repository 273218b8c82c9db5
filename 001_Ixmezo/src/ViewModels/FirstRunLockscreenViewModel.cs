/*
 * Drives the first-run prompt that asks whether the app should provide the lock screen. Confirming
 * awaits the system access request, then navigates to the main page whatever the answer; rejecting
 * navigates there directly. The IsLockScreenProvider setter also starts the access request,
 * without waiting for it. The request then either paints the lock screen from the currently
 * playing track or clears it, and notifies bindings of the provider state.
 */
namespace Ixmezo.ViewModels
{
    #region Using Directives

    using System;
    using System.Windows.Input;

    using Windows.Phone.System.UserProfile;

    using Ixmezo.CommandBinding;
    using Ixmezo.ImageCaching;
    using Ixmezo.LockScreenAgent;
    using Ixmezo.Views;

    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;

    #endregion

    public class FirstRunLockscreenViewModel : ViewModelBase
    {
        #region Fields

        private ICommand confirmContinueCommandField;

        private ICommand rejectContinueCommandField;

        #endregion

        #region Constructors and Destructors

        public FirstRunLockscreenViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
        }

        #endregion

        #region Public Properties

        public ICommand ConfirmContinueCommand
        {
            get
            {
                // DelegateCommand receives this lambda as async void, so Execute returns before
                // navigation. RequestLockScreenAccess catches its own failures, so navigation
                // still follows a denial or an error.
                return confirmContinueCommandField
                       ?? (confirmContinueCommandField = new DelegateCommand(async o =>
                           {
                                await RequestLockScreenAccess();
                                NowNavigateTo(MainPage.Path());
                           })
                              );
            }
        }

        public ICommand RejectContinueCommand
        {
            get
            {
                return rejectContinueCommandField
                       ?? (rejectContinueCommandField = new DelegateCommand(o => NowNavigateTo(MainPage.Path())));
            }
        }

        /// <summary>
        /// The value is read live from the system each time. With no backing field, bindings only
        /// update when a request raises the notification.
        /// </summary>
        public bool IsLockScreenProvider
        {
            get
            {
                if (LockScreenManager.IsProvidedByCurrentApplication)
                {
                    return true;
                }

                return false;
            }

            set
            {
                // Setting false does nothing and leaves the current provider state as it is.
                if (value)
                {
                    /* When calling with value.  User is requested Lock Screen access, and if 
                     * it is accepted, then show the lock screen; else act like nothing happened */
                    RequestLockScreenAccessNoWait();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This wrapper lets the property setter start the request without awaiting it; the
        /// returned result is dropped.
        /// </summary>
        private async void RequestLockScreenAccessNoWait()
        {
            await RequestLockScreenAccess();
        }

        private async System.Threading.Tasks.Task<LockScreenRequestResult> RequestLockScreenAccess()
        {
            // The new view model, built around a new BackgroundAudioPlayer, is used only to read
            // the player's state and current track.
            var nowPlayingVm = new NowPlayingViewModel(UiOperations, Session, App.Model, new BackgroundAudioPlayer());
            
            try
            {
                var result = await LockScreenManager.RequestAccessAsync();

                // The update runs whether access was granted or denied. A playing track supplies
                // the cached album-art path, tag, title, artist, album and current station name;
                // any other state clears the lock screen.
                if (nowPlayingVm.BackgroundAudioPlayer.PlayerState == Microsoft.Phone.BackgroundAudio.PlayState.Playing)
                {
                    Ixmezo.LockScreenAgent.LockScreenHelper.UpdateLockScreen(
                        CachedImageWorker.GetCachedFilePath(nowPlayingVm.BackgroundAudioPlayer.Track.AlbumArt.AbsoluteUri),
                        nowPlayingVm.BackgroundAudioPlayer.Track.Tag,
                        nowPlayingVm.BackgroundAudioPlayer.Track.Title,
                        nowPlayingVm.BackgroundAudioPlayer.Track.Artist,
                        nowPlayingVm.BackgroundAudioPlayer.Track.Album,
                        SessionHelper.CurrentStationName);
                }
                else
                {
                    LockScreenHelper.ClearLockScreen();
                }

                OnPropertyChanged("IsLockScreenProvider");

                return result;
            }
            catch
            {
                // Any exception is reported as Denied and skips the property notification above,
                // including one thrown by the lock screen update after access was granted.
                return LockScreenRequestResult.Denied;
            }
        }

        #endregion
    }
}
