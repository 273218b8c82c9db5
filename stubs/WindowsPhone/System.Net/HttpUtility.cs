// Stand-in for the phone's System.Net.HttpUtility: URL encoding and decoding, done by .NET's WebUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
