/*
 * Displays a message on an overlay: changing the Message dependency property runs a static
 * callback that forwards to the instance, which copies the text into the XAML's DisplayedMessage
 * element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixmezo.Controls
{
    public partial class ProgressOverlay : UserControl
    {
        public ProgressOverlay()
        {
            // Creates DisplayedMessage, which the change handler writes to.
            InitializeComponent();
        }

        /// <summary>
        /// Default is null; WPF runs the callback only when the value changes.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                        "Message",
                        typeof(string),
                        typeof(ProgressOverlay),
                        new PropertyMetadata(new PropertyChangedCallback(OnMessagePropertyChanged))
                        );

        public string Message
        {
            get { return (GetValue(MessageProperty) as string); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The callback is registered only on this type, so d is a ProgressOverlay.
        /// </summary>
        private static void OnMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProgressOverlay).OnMessageChanged(d, e);
        }

        private void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DisplayedMessage.Text = Message;
        }
    }
}
