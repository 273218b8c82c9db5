// Stand-in for the phone's System.Windows.Deployment: the one UI dispatcher of the app.
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment : DependencyObject
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }
    }
}
