// Replacement for the Microsoft.AppStudio.Phone library's string extensions (outside code, not served).
namespace Microsoft.AppStudio.Phone.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Fills the format's placeholders with the arguments.</summary>
        public static string Template(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
