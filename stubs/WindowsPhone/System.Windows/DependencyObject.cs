// Stand-in for the phone's System.Windows.DependencyObject: every object belongs to the one UI dispatcher,
// and keeps the values of its dependency properties, telling each property's callback of a change.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private static readonly Dispatcher uiDispatcher = new Dispatcher();

        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return uiDispatcher; }
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return this.values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = this.GetValue(dp);
            this.values[dp] = value;
            if (!object.Equals(oldValue, value) && dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, value));
            }
        }
    }
}
