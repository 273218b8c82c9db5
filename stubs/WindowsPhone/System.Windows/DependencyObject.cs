// Stand-in for the phone's System.Windows.DependencyObject: every object belongs to the one UI dispatcher.
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();

        public Dispatcher Dispatcher
        {
            get { return uiDispatcher; }
        }
    }
}
