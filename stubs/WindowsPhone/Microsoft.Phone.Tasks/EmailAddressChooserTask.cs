// Stand-in for the phone's Microsoft.Phone.Tasks.EmailAddressChooserTask: the user picks the address a test
// put in ChosenEmail (none when it is null); Completed then runs on the UI dispatcher.
using System;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public sealed class EmailAddressChooserTask
    {
        /// <summary>The address the user picks from the contacts next.</summary>
        public static string ChosenEmail { get; set; }

        public event EventHandler<EmailResult> Completed;

        public void Show()
        {
            string email = ChosenEmail;
            Console.WriteLine("[e-mail address chooser] " + (email ?? "(cancelled)"));
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.Completed != null)
                {
                    this.Completed(this, new EmailResult(email));
                }
            });
        }
    }
}
