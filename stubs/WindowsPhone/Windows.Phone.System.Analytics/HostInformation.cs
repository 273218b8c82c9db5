// Stand-in for the phone's Windows.Phone.System.Analytics.HostInformation: this machine's own id.
namespace Windows.Phone.System.Analytics
{
    public static class HostInformation
    {
        private const string MachineIdFile = "/etc/machine-id";

        /// <summary>
        /// The machine id or host name here, not the phone's per-publisher device id.
        /// </summary>
        public static string PublisherHostId
        {
            get
            {
                return global::System.IO.File.Exists(MachineIdFile)
                    ? global::System.IO.File.ReadAllText(MachineIdFile).Trim()
                    : global::System.Environment.MachineName;
            }
        }
    }
}
