// Stand-in for Silverlight's MessageBox and Clipboard: they print what they would show or copy.
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Prints "messagebox: caption: text [buttons] -> answer"; the answer is the next one the
    /// host queued (OK when none; an OK-only box always answers OK).
    /// </summary>
    public static class MessageBox
    {
        internal static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer = Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;

            if (button == MessageBoxButton.OK)
            {
                answer = MessageBoxResult.OK;
            }

            Console.WriteLine("messagebox: {0}: {1} [{2}] -> {3}", caption, OneLine(messageBoxText), button, answer);

            return answer;
        }

        internal static string OneLine(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }

    /// <summary>
    /// Prints "clipboard: text" for what would be copied.
    /// </summary>
    public static class Clipboard
    {
        public static void SetText(string text)
        {
            Console.WriteLine("clipboard: " + MessageBox.OneLine(text));
        }
    }
}
