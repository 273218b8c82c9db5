// Stand-in for the phone's System.Windows.VisualStateManager: nothing is drawn, so a control only records
// the state it was put in.
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace System.Windows
{
    public static class VisualStateManager
    {
        private static readonly ConditionalWeakTable<Control, string> states = new ConditionalWeakTable<Control, string>();

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            states.AddOrUpdate(control, stateName);
            return true;
        }
    }
}
