// Stand-in for the phone's Microsoft.Phone.Tasks.MarketplaceSearchTask: the store search is written to the
// console and kept in Shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class MarketplaceSearchTask
    {
        public static readonly List<MarketplaceSearchTask> Shown = new List<MarketplaceSearchTask>();

        public MarketplaceContentType ContentType { get; set; }

        public string SearchTerms { get; set; }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }

            Console.WriteLine("[store search] " + this.ContentType + ": " + this.SearchTerms);
        }
    }
}
