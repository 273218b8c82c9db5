// Stand-in for the phone toolkit's Microsoft.Phone.Controls.ListPicker: it holds its items and the one
// picked, telling of a new pick.
using System.Collections;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ListPicker : ItemsControl
    {
        private object selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                object oldItem = this.selectedItem;
                if (!object.Equals(oldItem, value))
                {
                    this.selectedItem = value;
                    if (this.SelectionChanged != null)
                    {
                        this.SelectionChanged(this, new SelectionChangedEventArgs(new[] { oldItem }, new[] { value }));
                    }
                }
            }
        }
    }
}
