/*
 * A content item that turns its IsSelected dependency property into the "Selected" or "Unselected"
 * visual state. The state is set once the template is applied, and again whenever IsSelected
 * changes, through the property-changed callback. ContentVisibility is a plain dependency property
 * that defaults to Visible and has no callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixmezo.Controls
{
    public class SwipingItemsControlItem : ContentControl
    {
        public SwipingItemsControlItem()
        {
            // The default style keyed to this type supplies the template that defines the two
            // visual states.
            this.DefaultStyleKey = typeof(SwipingItemsControlItem);
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Visual states come from the template, so the initial state can only take effect
            // after the template is applied.
            UpdateVisualState();
        }

        private static void VisualState_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static and shared, so the sender is cast back to the item before its
            // state is updated.
            var item = sender as SwipingItemsControlItem;
            if (item != null)
                item.UpdateVisualState();
        }

        private void UpdateVisualState()
        {
            if (this.IsSelected)
                VisualStateManager.GoToState(this, "Selected", true);
            else
                VisualStateManager.GoToState(this, "Unselected", true);
        }

        public static readonly DependencyProperty ContentVisibilityProperty = 
            DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(SwipingItemsControlItem), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// With the default of false, a new item enters "Unselected" when its template is applied.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(SwipingItemsControlItem), new PropertyMetadata(false, VisualState_Changed));
    }
}
