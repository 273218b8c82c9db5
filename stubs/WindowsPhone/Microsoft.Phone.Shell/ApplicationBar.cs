// Stand-in for the phone's Microsoft.Phone.Shell.ApplicationBar: it holds its menu items and whether it shows.
using System.Collections;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList menuItems = new ArrayList();

        public ApplicationBar()
        {
            this.IsVisible = true;
        }

        public bool IsVisible { get; set; }

        public IList MenuItems
        {
            get { return this.menuItems; }
        }
    }
}
