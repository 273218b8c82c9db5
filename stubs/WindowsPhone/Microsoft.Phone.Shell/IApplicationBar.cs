// Stand-in for the phone's Microsoft.Phone.Shell.IApplicationBar.
using System.Collections;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        IList MenuItems { get; }
    }
}
