// Stand-in for the phone's System.Windows.MessageBox: the box is written to the console and kept in Shown;
// an OK/Cancel box gets the answer a test set in Answer (the user's tap), OK unless set.
using System.Collections.Generic;

namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>The boxes shown, oldest first, as "caption: text".</summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>What the user taps on the OK/Cancel boxes that follow.</summary>
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (Shown)
            {
                Shown.Add(caption + ": " + messageBoxText);
            }

            Console.WriteLine("[message box] " + caption + ": " + messageBoxText);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : Answer;
        }
    }
}
