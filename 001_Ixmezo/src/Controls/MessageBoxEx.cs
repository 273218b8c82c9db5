namespace Ixmezo.Controls
{
    using System.Windows;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// A message box that waits for its answer: the left button is the box's OK, the right one
    /// (or the back key) its cancel.
    /// </summary>
    public static class MessageBoxEx
    {
        public static CustomMessageBoxResult Show(string message, string caption, string leftButtonText, string rightButtonText)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? CustomMessageBoxResult.LeftButton
                : CustomMessageBoxResult.RightButton;
        }
    }
}
