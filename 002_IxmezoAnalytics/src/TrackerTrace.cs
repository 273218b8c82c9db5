/*
 * Acts as a no-op trace sink. Written lines are discarded, and since nothing assigns the log,
 * GetLog returns an empty string.
 */
namespace Ixmezo.Analytics
{
    public class TrackerTrace
    {
        private static volatile string log = string.Empty;

        public static void WriteLine(string line)
        {
            // Intentionally empty here
        }

        public static void FlushLogToOutput()
        {
            // Intentionally empty here
        }

        public static string GetLog()
        {
            return log;
        }
    }
}
