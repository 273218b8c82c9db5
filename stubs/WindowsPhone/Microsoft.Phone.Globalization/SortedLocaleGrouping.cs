// Stand-in for the phone's Microsoft.Phone.Globalization.SortedLocaleGrouping: the groups of an alphabetic
// list, "#" for what does not start with a letter, then one group per letter.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Phone.Globalization
{
    public class SortedLocaleGrouping
    {
        private readonly CultureInfo culture;

        public SortedLocaleGrouping(CultureInfo culture)
        {
            this.culture = culture;
        }

        public bool SupportsPhonetics
        {
            get { return false; }
        }

        public IEnumerable<string> GroupDisplayNames
        {
            get { return new[] { "#" }.Concat(Enumerable.Range('a', 26).Select(c => ((char)c).ToString())); }
        }

        public int GetGroupIndex(string text)
        {
            char first = string.IsNullOrEmpty(text) ? ' ' : char.ToLower(text[0], this.culture);
            return first >= 'a' && first <= 'z' ? first - 'a' + 1 : 0;
        }
    }
}
