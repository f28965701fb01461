// Stand-in for Silverlight's System.Windows.Markup.XamlParseException.
using System;

namespace System.Windows.Markup
{
    /// <summary>
    /// Raised when markup cannot be loaded; line and position are 1-based, 0 when unknown.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException()
        {
        }

        public XamlParseException(string message) : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        internal XamlParseException(string description, int line, int position, Exception innerException)
            : base(line > 0 ? string.Format("{0} [Line: {1} Position: {2}]", description, line, position) : description, innerException)
        {
            LineNumber = line;
            LinePosition = position;
        }

        public int LineNumber { get; private set; }

        public int LinePosition { get; private set; }
    }
}
