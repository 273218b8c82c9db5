using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalroZa.Extensions
{
    /// <summary>
    /// Extensions to supplement the existing Uri class in the .NET-Framework. 
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Parses the URI into a dictionary of key value pairs.
        /// </summary>
        /// <param name="value">The uri to parse.</param>
        /// <returns>A collection of the query string keys and values.</returns>
        public static Dictionary<string, string> ParseQueryString(this Uri value)
        {
            // Works on the whole URI string, so a URI with no '?' is split as if it were all
            // query.
            string uri = value.ToString();

            var dictionary = new Dictionary<string, string>();

            // Only text after the first '?' is kept; later '?' characters stay in values.
            if (uri.Contains("?"))
            {
                uri = uri.Substring(uri.IndexOf('?') + 1);
            }

            foreach (var keyValuePair in Regex.Split(uri, "&"))
            {
                var pair = Regex.Split(keyValuePair, "=");

                // A value containing '=' splits into more than two parts and is stored as empty,
                // as is a bare key.
                if (pair.Length == 2)
                {
                    // Duplicate keys throw from Dictionary.Add; only values are URL-decoded, keys
                    // are not.
                    dictionary.Add(pair[0], HttpUtility.UrlDecode(pair[1]));
                }
                else
                {
                    dictionary.Add(pair[0], string.Empty);
                }
            }

            return dictionary;
        }
    }
}
