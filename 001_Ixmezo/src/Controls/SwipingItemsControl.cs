using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixmezo.Controls
{
    /// <summary>
    /// The now playing track swiper: shows one item at a time and tells when the selected index changes.
    /// </summary>
    public class SwipingItemsControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SwipingItemsControl), new PropertyMetadata(0, SelectedIndex_Changed));

        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void SelectedIndex_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var swiper = sender as SwipingItemsControl;
            if (swiper != null && swiper.SelectedIndexChanged != null)
                swiper.SelectedIndexChanged(swiper, EventArgs.Empty);
        }
    }
}
