// Stand-in for the phone's Microsoft.Phone.Controls.PhoneApplicationPage: a page with its app bar, its
// state (kept while the app is away) and the back key.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public IApplicationBar ApplicationBar { get; set; }

        public IDictionary<string, object> State
        {
            get { return this.state; }
        }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }
}
