/*
 * Backs a looping selector with a list and one selected item. Every change of selection, whether
 * from a new list or a direct set, goes through SelectedItem, which raises SelectionChanged only
 * when the item really differs.
 */
namespace Ixmezo.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Microsoft.Phone.Controls.Primitives;

    /// <summary>
    /// The items of a looping selector; setting the source selects its first item.
    /// </summary>
    public class LoopingDataSource<T> : ILoopingSelectorDataSource
    {
        private IList<T> source;

        private object selectedItem;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IList<T> Source
        {
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
                // An empty list gives a null selection. The cast to object lets both branches
                // share one type.
                this.SelectedItem = this.source.Count > 0 ? (object)this.source[0] : null;
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                // object.Equals also handles null, so setting the same item again, or null over
                // null, raises nothing.
                if (!object.Equals(this.selectedItem, value))
                {
                    object oldItem = this.selectedItem;
                    this.selectedItem = value;
                    var handler = this.SelectionChanged;
                    if (handler != null)
                    {
                        // Listeners get one removed item and one added item. A first selection
                        // reports a single null as removed.
                        handler(this, new SelectionChangedEventArgs(new object[] { oldItem }, new object[] { value }));
                    }
                }
            }
        }
    }
}
