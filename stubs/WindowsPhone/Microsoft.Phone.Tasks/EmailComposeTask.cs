// Stand-in for the phone's Microsoft.Phone.Tasks.EmailComposeTask: the mail composed is written to the
// console and kept in Shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailComposeTask
    {
        public static readonly List<EmailComposeTask> Shown = new List<EmailComposeTask>();

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }

            Console.WriteLine("[e-mail] to " + this.To + ": " + this.Subject + "\n" + this.Body);
        }
    }
}
