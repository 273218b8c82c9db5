/*
 * Exposes two settings toggles that read and write SessionHelper.Settings directly instead of
 * keeping local fields, so every read returns the stored value.
 */
namespace Ixmezo.ViewModels
{
    using Microsoft.Phone.Shell;
    using RalroZa;
    using RalroZa.Helpers;
    using RalroZa.Models;

    public class SettingsAdvancedViewModel
        : ViewModelBase
    {
        public SettingsAdvancedViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
        }

        public bool HigherAudioQuality
        {
            get
            {
                return SessionHelper.Settings.SelectedAudioQuality == AudioQualitySetting.High;
            }

            set
            {
                // Only two levels are mapped: true stores High and false stores Medium; any stored
                // quality other than High reads back as false.
                if (value)
                {
                    SessionHelper.Settings.SelectedAudioQuality = AudioQualitySetting.High;
                }
                else
                {
                    SessionHelper.Settings.SelectedAudioQuality = AudioQualitySetting.Medium;
                }
            }
        }

        public bool ConserveBattery
        {
            get
            {
                return SessionHelper.Settings.BatteryConserve;
            }

            set
            {
                // Idle detection is changed only when the phone application service exists, but
                // the preference is saved in either case; Enabled lets the device lock while
                // battery is being conserved.
                if (PhoneApplicationService.Current != null)
                {
                    if (value)
                    {
                        PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
                    }
                    else
                    {
                        PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                    }
                }

                SessionHelper.Settings.BatteryConserve = value;
            }
        }

        public void Refresh()
        {
        }
    }
}
