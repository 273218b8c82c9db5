namespace Ixmezo.ViewModels
{
    using System;
    using System.Windows.Navigation;
    using Ixmezo.Views;

    /// <summary>
    /// The association uri mapper.
    /// </summary>
    public class AssociationUriMapper : UriMapperBase
    {
        /// <summary>
        /// The map uri.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <returns>
        /// The map uri.
        /// </returns>
        public override Uri MapUri(Uri uri)
        {
            if (uri != null)
            {
                // Decoded so that the encoded launch link can be compared as plain text.
                string uriStr = System.Net.HttpUtility.UrlDecode(uri.ToString());

                if (uriStr.StartsWith("/Protocol?encodedLaunchUri=ixmezo://") ||
                    uriStr.StartsWith("/Protocol?encodedLaunchUri=music://"))
                {
                    // Any other URI passes through unchanged.
                    return this.HandleIxmezoProtocol(uri);
                }
            }

            return uri;
        }

        /// <summary>
        /// Parses ixmezo://play*- protocols and translates it.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <returns>
        /// Search query translated from the protocol.
        /// </returns>
        private Uri HandleIxmezoProtocol(Uri uri)
        {
            string uriString = System.Net.HttpUtility.UrlDecode(uri.ToString());
            int startIndex = 0;

            if (uriString.StartsWith("/Protocol?encodedLaunchUri=ixmezo://"))
            {
                startIndex = uriString.IndexOf("ixmezo://") + 9;
            }
            
            if (uriString.StartsWith("/Protocol?encodedLaunchUri=music://"))
            {
                startIndex = uriString.IndexOf("music://") + 8;
            }
           
            int slash = uriString.IndexOf("/", startIndex);
            int length = (slash < 0 ? uriString.Length : slash) - startIndex;
            
            // The text between the scheme and the next slash (or the end) becomes the search query.
            string filteredString = uriString.Substring(startIndex, length);
            return Search.Path(filteredString, true);
        }
    }
}
