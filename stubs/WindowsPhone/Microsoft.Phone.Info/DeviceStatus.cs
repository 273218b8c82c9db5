// Stand-in for the phone's Microsoft.Phone.Info.DeviceStatus: the maker and name of the machine the app runs on.
using System;
using System.IO;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        private const string VendorFile = "/sys/class/dmi/id/sys_vendor";

        public static string DeviceManufacturer
        {
            get { return File.Exists(VendorFile) ? File.ReadAllText(VendorFile).Trim() : string.Empty; }
        }

        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }
    }
}
