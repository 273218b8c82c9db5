/*
 * Displays one numbered entry of an interval picker and maps two flags onto template visual
 * states. Number is copied into the template's NumberText block. IsActive selects Active or
 * Inactive and then, together with IsShown, Shown or NotShown. Property-change callbacks and
 * OnApplyTemplate both go through the same Bind methods, so values set before the template loads
 * are applied once it is.
 */
using System.Windows;
using System.Windows.Controls;



namespace Ixmezo.Controls
{
    public class IntervalPickerItem : Control
    {
        public static readonly DependencyProperty IsShownProperty = DependencyProperty.Register("IsShown", typeof(bool), typeof(IntervalPickerItem), new PropertyMetadata(false, OnShownChanged));
        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register("Number", typeof(int), typeof(IntervalPickerItem), new PropertyMetadata(0, OnNumberChanged));
        private static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(IntervalPickerItem), new PropertyMetadata(false, OnIsActiveChanged));




        /// <summary>
        /// Null until OnApplyTemplate looks up the NumberText part, and stays null if the template
        /// has none; BindNumber checks for that.
        /// </summary>
        private TextBlock numberText;

        public IntervalPickerItem()
        {
            this.DefaultStyleKey = typeof(IntervalPickerItem);
        }



        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }



        public bool IsShown
        {
            get { return (bool)GetValue(IsShownProperty); }
            set { SetValue(IsShownProperty, value); }
        }





        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }





        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null for a missing part, which BindNumber tolerates, but a
            // part of another type makes this cast throw.
            this.numberText = (TextBlock)GetTemplateChild("NumberText");
            base.OnApplyTemplate();

            // Re-applies the current values, because changes made before the template existed had
            // no text block to write to and no visual states to switch.
            BindNumber();
            BindHighlightedState();
        }



        private static void OnNumberChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var intervalPickerItem = owner as IntervalPickerItem;
            if (intervalPickerItem != null)
            {
                intervalPickerItem.BindNumber();
            }
        }



        private static void OnShownChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var intervalPickerItem = owner as IntervalPickerItem;
            if (intervalPickerItem != null)
            {
                intervalPickerItem.BindShownState();
            }
        }

        private static void OnIsActiveChanged(DependencyObject owner, DependencyPropertyChangedEventArgs args)
        {
            var intervalPickerItem = owner as IntervalPickerItem;

            if (intervalPickerItem != null)
            {
                intervalPickerItem.BindHighlightedState();
            }
        }



        private void BindShownState()
        {
            // NotShown is chosen only when both flags are false, so an active item never enters
            // it; for example, IsActive true with IsShown false leaves the shown state as it was.
            if (!this.IsActive && !this.IsShown)
            {
                VisualStateManager.GoToState(this, "NotShown", true);
                return;
            }

            if (this.IsShown)
            {
                VisualStateManager.GoToState(this, "Shown", true);
            }
        }

        private void BindHighlightedState()
        {
            if (this.IsActive)
            {
                VisualStateManager.GoToState(this, "Active", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Inactive", true);
            }

            // Runs after the highlight change so that clearing IsActive while IsShown is false
            // also moves the item to NotShown.
            this.BindShownState();
        }

        private void BindNumber()
        {
            if (this.numberText != null)
            {
                this.numberText.Text = this.Number.ToString();
            }
        }
    }
}
