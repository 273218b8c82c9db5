// Stand-in for the phone's System.Windows.VisualStateManager: nothing is drawn, so a state has nothing to show.
using System.Windows.Controls;

namespace System.Windows
{
    public static class VisualStateManager
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return true;
        }
    }
}
