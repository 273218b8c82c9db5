// Stand-in for the phone's Microsoft.Phone.Shell.ShellToast: a toast the phone shows, written to the console
// and kept (Shown) for a test to read.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class ShellToast
    {
        private static readonly List<ShellToast> shown = new List<ShellToast>();

        public static IReadOnlyList<ShellToast> Shown
        {
            get { lock (shown) { return shown.ToArray(); } }
        }

        public string Title { get; set; }

        public void Show()
        {
            lock (shown)
            {
                shown.Add(this);
            }

            Console.WriteLine("Toast: " + this.Title);
        }
    }
}
