// Stand-in for Silverlight's OpenFileDialog: the file is the one the host chose beforehand ("choose PATH").
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Windows.Controls
{
    /// <summary>
    /// Prints "openfiledialog: filter" and answers with the next file the host queued, or false
    /// (cancelled) when none is queued.
    /// </summary>
    public sealed class OpenFileDialog
    {
        internal static readonly Queue<string> Choices = new Queue<string>();

        public string Filter { get; set; }

        public int FilterIndex { get; set; }

        public bool Multiselect { get; set; }

        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            File = Choices.Count > 0 ? new FileInfo(Choices.Dequeue()) : null;
            Console.WriteLine("openfiledialog: {0} -> {1}", Filter, File != null ? File.Name : "cancelled");
            return File != null;
        }
    }
}
