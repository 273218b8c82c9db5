// Stand-in for the phone's Microsoft.Devices.DeviceType: a device or the emulator.
namespace Microsoft.Devices
{
    public enum DeviceType
    {
        Device,
        Emulator
    }
}
