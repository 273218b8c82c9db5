/*
 * Backs the lock screen preview page. It reports whether the app is the lock screen provider, lets
 * the user request that role, and opens the system lock screen settings. The IsLockScreenProvider
 * setter starts the access request as async void. Once the prompt returns, the request loads the
 * stored station session and paints the lock screen from the playing track, or clears it when
 * nothing plays. Refresh and both outcomes of the request raise the IsLockScreenProvider
 * notification, so a bound toggle re-reads the live system value.
 */
namespace Ixmezo.ViewModels
{
    #region Using Directives

    using System;
    using System.Windows.Input;

    using Windows.Foundation;
    using Windows.Phone.System.UserProfile;
    using Windows.System;

    using Ixmezo.CommandBinding;
    using Ixmezo.ImageCaching;
    using Ixmezo.LockScreenAgent;
    using Ixmezo.Views;

    using RalroZa;
    using RalroZa.Exceptions;
    using RalroZa.Helpers;

    #endregion

    public class LockScreenPreviewViewModel : ViewModelBase
    {
        #region Fields

        
        private ICommand lockScreenCommandField;

        #endregion

        #region Constructors and Destructors

        public LockScreenPreviewViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
        }

        #endregion

        #region Public Properties

        public ICommand LockScreenCommand
        {
            get
            {
                // The command is cached. Launching the ms-settings-lock: URI opens the system lock
                // screen settings, and any launch failure is swallowed, so the tap simply does
                // nothing.
                return lockScreenCommandField
                       ?? (lockScreenCommandField = new DelegateCommand(async o =>
                                                                              {
                                                                                  try
                                                                                  {
                                                                                      await Windows.System.Launcher.LaunchUriAsync(
                                                                                          new Uri("ms-settings-lock:"));
                                                                                  }
                                                                                  catch
                                                                                  {
                                                                                  }
                                                                              }));
            }
        }

        /// <summary>
        /// There is no backing field: each read asks LockScreenManager, so bindings see a change
        /// only when a notification is raised.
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
                // false is ignored. Only true starts an access request, and the setter returns
                // before the request finishes.
                if (value)
                {
                    /* When calling with value, user is requested Lock Screen access, and if
                      * it is accepted, then show the lock screen; else act like nothing happened */
                    RequestLockScreenAccess();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// This raises the notification without making a request, so bindings re-read the live
        /// provider state, such as after changes made in the system settings.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("IsLockScreenProvider");
        }

        #endregion

        #region Methods

        /// <summary>
        /// async void with a catch-all, so failures never escape; they leave the lock screen
        /// unchanged and the bound state shows the provider as it is.
        /// </summary>
        private async void RequestLockScreenAccess()
        {
            // The new view model, built around a new BackgroundAudioPlayer, is used only to read
            // playback state and the current track.
            var nowPlayingVm = new NowPlayingViewModel(UiOperations, Session, App.Model, new BackgroundAudioPlayer());

            try
            {
                await LockScreenManager.RequestAccessAsync();

                //Load session after request screen access.
                if (nowPlayingVm.BackgroundAudioPlayer.PlayerState == Microsoft.Phone.BackgroundAudio.PlayState.Playing)
                {
                    // The stored station session is loaded before SessionHelper.CurrentStationName
                    // is read for the update below.
                    SessionHelper.ReadStationSessionFromIsolatedStorage();
                    // The outcome of the access request is not checked; the update or clear runs
                    // whether access was granted or not.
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
            }
            catch
            {
                // The notification is raised on failure too, so a bound toggle re-reads the system
                // value instead of keeping the true it was set to.
                OnPropertyChanged("IsLockScreenProvider");
            }
        }

        #endregion
    }
}
