/*
 * Uppercases each character that starts the string or follows whitespace, and lowercases every
 * other character; null and empty input are returned unchanged.
 */
using System.Text;

namespace Ixmezo.Speech.Extensions
{
    public static class StringExtensions
    {
        public static string ToTitleCase(this string value)
        {
            if (value == null)
                return null;
            if (value.Length == 0)
                return value;

            var builder = new StringBuilder(value);
            builder[0] = char.ToUpper(builder[0]);
            for (int i = 1; i < builder.Length; i++)
            {
                // Trace: "hELLO wORLD" becomes "Hello World".
                if (char.IsWhiteSpace(builder[i - 1]))
                    builder[i] = char.ToUpper(builder[i]);
                else
                    builder[i] = char.ToLower(builder[i]);
            }
            return builder.ToString();
        }
    }
}
