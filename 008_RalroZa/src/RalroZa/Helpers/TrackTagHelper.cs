/*
 * Reads single fields from a track tag whose values are separated by '|' characters. Each getter
 * splits the tag afresh and takes one position: 0 for the id, 4 for the station token, 5 for the
 * ad flag, 7 to 9 for name, artist and album, and 10 for the duration. No state is kept, so the
 * getters can be called in any order. A tag that is null, empty or too short yields a default
 * rather than an exception: null for the id and station token, an empty string for the text
 * fields, zero duration, and false for the ad flag.
 */
using System;

namespace RalroZa.Helpers
{
    /// <summary>
    /// Helper file to read / update Track Tags.
    /// </summary>
    public class TrackTagHelper
    {
        public static string GetTrackId(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 1)
                {
                    return tokens[0];
                }
            }

            return null;
        }

        public static string GetStationToken(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 5)
                {
                    return tokens[4];
                }
            }

            return null;
        }

        /// <summary>
        /// Field 10 holds whole seconds, so "215" gives 3 minutes 35 seconds; a value that does not
        /// parse as an integer falls through to zero.
        /// </summary>
        public static TimeSpan GetDuration(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 11)
                {
                    int duration = 0;
                    bool parsed = int.TryParse(tokens[10], out duration);
                    if (parsed)
                    {
                        return TimeSpan.FromSeconds(duration);
                    }
                }
            }

            return TimeSpan.FromSeconds(0);
        }

        /// <summary>
        /// A tag with no '|' at all, such as "42", counts as an ad. Otherwise field 5 must parse as
        /// a boolean ("True" or "false" in any case), and anything else gives false.
        /// </summary>
        public static bool GetIsAd(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length == 1)
                {
                    return true;
                }
                else if (tokens.Length >= 6)
                {
                    bool isAd = false;
                    if (bool.TryParse(tokens[5], out isAd))
                    {
                        return isAd;
                    }
                }
            }

            return false;
        }

        public static string GetTrackName(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 8)
                {
                    return tokens[7];
                }
            }

            return string.Empty;
        }

        public static string GetArtist(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 9)
                {
                    return tokens[8];
                }
            }

            return string.Empty;
        }

        public static string GetAlbum(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] tokens = tag.Split("|".ToCharArray());
                if (tokens.Length >= 10)
                {
                    return tokens[9];
                }
            }
            
            return string.Empty;
        }
    }
}
