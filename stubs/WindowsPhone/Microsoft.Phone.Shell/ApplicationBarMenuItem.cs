// Stand-in for the phone's Microsoft.Phone.Shell.ApplicationBarMenuItem.
using System;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarMenuItem
    {
        public event EventHandler Click;

        public string Text { get; set; }
    }
}
