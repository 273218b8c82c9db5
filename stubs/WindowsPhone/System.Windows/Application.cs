// Stand-in for the phone's System.Windows.Application: the process's application object and its package files.
using System.IO;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private static Application current;

        private readonly SilverlightHost host = new SilverlightHost();

        public Application()
        {
            current = this;
        }

        /// <summary>The app, or in a process that made none (an agent's), the one made for it.</summary>
        public static Application Current
        {
            get { return current ?? new Application(); }
        }

        public SilverlightHost Host
        {
            get { return this.host; }
        }

        /// <summary>A file of the app's package (beside the program), or null when the package has none.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }
    }
}
