// Stand-in for the phone's Microsoft.Phone.Tasks.WebBrowserTask: the page opened is written to the console
// and kept in Shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        public static readonly List<WebBrowserTask> Shown = new List<WebBrowserTask>();

        public Uri Uri { get; set; }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }

            Console.WriteLine("[browser] " + this.Uri);
        }
    }
}
