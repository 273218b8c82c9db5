// Stand-in for the phone's Microsoft.Phone.Tasks.SmsComposeTask: the message composed is written to the
// console and kept in Shown.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class SmsComposeTask
    {
        public static readonly List<SmsComposeTask> Shown = new List<SmsComposeTask>();

        public string Body { get; set; }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this);
            }

            Console.WriteLine("[sms] " + this.Body);
        }
    }
}
