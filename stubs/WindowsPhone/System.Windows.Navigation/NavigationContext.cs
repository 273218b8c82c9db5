// Stand-in for the phone's System.Windows.Navigation.NavigationContext: the decoded query of the page's URI.
using System.Collections.Generic;

namespace System.Windows.Navigation
{
    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            this.QueryString = new Dictionary<string, string>();
            string text = uri.OriginalString;
            int query = text.IndexOf('?');
            if (query < 0)
            {
                return;
            }

            foreach (string pair in text.Substring(query + 1).Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (pair.Length > 0)
                {
                    this.QueryString[HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals))] =
                        equals < 0 ? string.Empty : HttpUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}
