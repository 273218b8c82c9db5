// Stand-in for the phone's Microsoft.Devices.Environment: what the app runs on (here a device, not the emulator).
namespace Microsoft.Devices
{
    public static class Environment
    {
        public static DeviceType DeviceType
        {
            get { return DeviceType.Device; }
        }
    }
}
