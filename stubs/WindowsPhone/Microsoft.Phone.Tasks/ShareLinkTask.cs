// Stand-in for the phone's Microsoft.Phone.Tasks.ShareLinkTask: the link shared is written to the console
// and kept in Shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class ShareLinkTask
    {
        public static readonly List<ShareLinkTask> Shown = new List<ShareLinkTask>();

        public string Title { get; set; }

        public string Message { get; set; }

        public Uri LinkUri { get; set; }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }

            Console.WriteLine("[share] " + this.Title + ": " + this.Message + " " + this.LinkUri);
        }
    }
}
