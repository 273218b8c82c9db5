/*
 * Exposes configuration values as static properties, each forwarding to the member of the same
 * name on LiveConfig, so callers read settings through one class whose getters choose the source.
 * Nothing is cached: every read evaluates the LiveConfig member again.
 */
namespace RalroZa
{
    /// <summary>
    /// The class is not static, but all eleven of its members are static string properties with
    /// getters only.
    /// </summary>
    public class SwitchingConfig
    {
        public static string BlowFishRequestKey
        {
            get { return LiveConfig.BlowFishRequestKey; }
        }

        public static string DeviceDescription
        {
            get { return LiveConfig.DeviceDescription; }
        }

        public static string PartnerDeviceModel
        {
            get { return LiveConfig.PartnerDeviceModel; }
        }

        public static string PartnerPassword
        {
            get { return LiveConfig.PartnerPassword; } 
        }

        public static string PartnerUserName
        {
            get { return LiveConfig.PartnerUserName; } 

        }

        public static string PartnerVersion
        {
            get { return LiveConfig.PartnerVersion; } 
        }

        public static string ServerBaseUrl
        {
            get { return LiveConfig.ServerBaseUrl; }
        }

        public static string SyncTimeKey
        {
            get { return LiveConfig.SyncTimeKey; }
        }

        public static string AllowedCountries
        {
            get { return LiveConfig.AllowedCountries; }
        }

        public static string ShareTrackUrl
        {
            get { return LiveConfig.ShareTrackUrl; }
        }

        public static string GenericUrl
        {
            get { return LiveConfig.GenericUrl; }
        }

    }

}
