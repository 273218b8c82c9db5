// Stand-in for the phone's Microsoft.Phone.Shell.StandardTileData.
using System;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// The phone's class also has Count and BackContent, absent here.
    /// </summary>
    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage
        {
            get { return this.Get<Uri>("BackgroundImage"); }
            set { this.Set("BackgroundImage", value); }
        }

        public Uri BackBackgroundImage
        {
            get { return this.Get<Uri>("BackBackgroundImage"); }
            set { this.Set("BackBackgroundImage", value); }
        }

        public string BackTitle
        {
            get { return this.Get<string>("BackTitle"); }
            set { this.Set("BackTitle", value); }
        }
    }
}
