// Stand-in for the phone's Microsoft.Phone.Shell.PhoneApplicationService: the app's idle-detection setting.
namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        private static readonly PhoneApplicationService current = new PhoneApplicationService();

        public static PhoneApplicationService Current
        {
            get { return current; }
        }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }
    }
}
