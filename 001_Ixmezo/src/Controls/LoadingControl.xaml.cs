/*
 * Shows a loading view whose LoadingMessage text block mirrors the Message dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixmezo.Controls
{
    /// <summary>
    /// Loading Control
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(LoadingControl), new PropertyMetadata(null, MessageChangedCallback));

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingControl"/> class.
        /// </summary>
        public LoadingControl()
        {
            InitializeComponent();
        }

        public string Message {
            get { return (string) GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The direct cast relies on the property being registered with LoadingControl as its
        /// owner.
        /// </summary>
        private static void MessageChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((LoadingControl) dependencyObject).UpdateMessage();
        }

        private void UpdateMessage()
        {
            // The callback fires only on change, so the default null is never pushed, and the text
            // block keeps its XAML content until Message is first set.
            LoadingMessage.Text = Message;
        }

    }
}
