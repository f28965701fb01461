using System;
using System.Text;
using System.Xml;
using System.IO;

namespace BELSATEC.Components
{
    /// <summary>
    /// Conversion of a restricted subset of well-formed XAML into a corresponding
    /// well-formed HTML. Allows to convert the formatted Text into a
    /// corresponding HTML code, which (unlike XAML ) can be displayed by built-in
    /// html browser control.
    /// </summary>
    public class Xaml2HtmlConverter
    {
        /// <summary>
        /// Root method for converting XAML into HTML (by default, it will be converted 
        /// into HTML through Formatted Text).
        /// </summary>
        public string Convert(string xaml)
        {
            StringBuilder sbHtml = new StringBuilder();

            // stream represented by "feed" is supposed to be a properly formed XAML;
            // otherwise, exit gracefully
            XmlReaderSettings xrs = new XmlReaderSettings();
            // Fragment conformance lets the input have several top-level elements and no XML
            // declaration.
            xrs.ConformanceLevel = ConformanceLevel.Fragment;
            xrs.IgnoreComments = true;
            xrs.IgnoreProcessingInstructions = true;
            // Whitespace is kept so that it does not shift the reader differently from the depth
            // checks. Whitespace nodes are still skipped by the type switches.
            xrs.IgnoreWhitespace = false;

            XmlReader reader = XmlReader.Create(new StringReader(xaml), xrs);

            try
            {
                // Only Section elements produce output. All other elements and text at any depth
                // outside a Section are dropped.
                while (reader.Read())
                {
                    // Nodes are proccessed by node type
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                string elementName = reader.Name;

                                switch (elementName)
                                {
                                    // If this is the "Section" element, than we
                                    // know the tag/can proccess it - now we parse
                                    // the nested paths of tree
                                    case "Section":
                                        // parseXamlSection returns with the reader already on a
                                        // node past its content. The outer loop then reads one
                                        // node further, so a sibling directly after a section can
                                        // be skipped.
                                        parseXamlSection(ref sbHtml,
                                            ref reader);
                                        break;

                                        // The rest of elements should never been
                                        // encountered by the reader, shown like
                                        // Section element can contain only Section
                                        // element

                                    default:
                                        break;
                                }
                                break;
                            }
                    }
                }
            }
            catch (XmlException)
            {
                // ignore the rest of possibly corrupted XAML
                return "";
            }

            // An empty input or input with no Section returns the empty string, the same result as
            // malformed XAML.
            return sbHtml.ToString();
        }

        /// <summary>
        /// Method for processing of Section element.
        /// </summary>
        /// <param name="sbHtml"></param>
        /// <param name="reader"></param>
        private void parseXamlSection(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            // Identify the depth level of Section element 
            int ownerElementDepth = reader.Depth;

            // Prepare for the contents of paragraph
            sbHtml.Append("<HTML><BODY>\n");

            // An empty Paragraph leaves the reader on the node that ended its loop, which has not
            // yet been processed. Clearing this flag makes the next pass inspect that node instead
            // of reading past it.
            bool proceedToNextTag = true;
            // Until "reader.Read()" is true we have node to proccess..
            while (!proceedToNextTag || reader.Read())
            {
                proceedToNextTag = true;
                // We have our contents only in Paragraph depth + 1 - exit otherwise
                if (reader.Depth != ownerElementDepth + 1)
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = reader.Name;

                            switch (elementName)
                            {
                                // 2 important elements to recognize:
                                // Paragraph and Run
                                case "Paragraph":
                                    // A non-empty paragraph sets the flag back to true, so the
                                    // node that ended the paragraph's loop is skipped. Only empty
                                    // paragraphs keep that node.
                                    parseXamlParagraph(ref sbHtml, ref reader, ref proceedToNextTag);
                                    break;

                                case "Run":
                                    parseXamlRun(ref sbHtml, ref reader);
                                    break;

                                case "LineBreak":
                                    parseXamlLineBreak(ref sbHtml, ref reader);
                                    break;

                                case "Span":
                                    parseXamlSpan(ref sbHtml, ref reader);
                                    break;

                                case "Bold":
                                    parseXamlBold(ref sbHtml, ref reader);
                                    break;

                                case "Hyperlink":
                                    parseXamlHyperlink(ref sbHtml, ref reader);
                                    break;

                                case "Underline":
                                    parseXamlUnderline(ref sbHtml, ref reader);
                                    break;

                                case "Italic":
                                    parseXamlItalic(ref sbHtml, ref reader);
                                    break;
                            }

                            break;
                        }
                }
            }

            sbHtml.Append("</BODY></HTML>");
        }

        private void parseTextAlignmentAttribute(
            ref StringBuilder sbHtml,
            ref XmlReader reader)
        {
            string TextAlignmentStr = reader.GetAttribute("TextAlignment");
            if (TextAlignmentStr != null)
            {
                switch (TextAlignmentStr.ToLower())
                {
                    case "center":
                        sbHtml.Append(" align=\"center\"");
                        break;

                    case "right":
                        sbHtml.Append(" align=\"right\"");
                        break;

                    case "justify":
                        sbHtml.Append(" align=\"justify\"");
                        break;
                }
            }
        }

        private void parseXamlParagraph(
            ref StringBuilder sbHtml,
            ref XmlReader reader,
            ref bool readNext)
        {
            int ownerElementDepth = reader.Depth;

            // Prepare header for the paragraph
            StringBuilder sbParagraphHeader = new StringBuilder("<p ");
            // Left alignment and unknown values add no attribute, leaving the browser's default
            // left alignment.
            parseTextAlignmentAttribute(ref sbParagraphHeader, ref reader);
            sbParagraphHeader.Append(">");

            // Process the content
            StringBuilder sbParagraphBody = new StringBuilder();
            // Until reader.Read() is true we have node to proccess..
            while (reader.Read())
            {
                // We have our contents only in Paragraph depth + 1 - exit otherwise
                if (reader.Depth != ownerElementDepth + 1)
                {
                    // Any node at another depth, normally the Paragraph's end tag, ends the
                    // paragraph. A self-closing Paragraph has no end tag, so its loop stops at the
                    // next sibling.
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                // 2 important elements to recognize:
                                // Run and LineBreak
                                case "Run":
                                    parseXamlRun(ref sbParagraphBody, ref reader);
                                    break;

                                case "Span":
                                    parseXamlSpan(ref sbParagraphBody, ref reader);
                                    break;

                                case "Bold":
                                    parseXamlBold(ref sbParagraphBody, ref reader);
                                    break;

                                case "Hyperlink":
                                    parseXamlHyperlink(ref sbParagraphBody, ref reader);
                                    break;

                                case "Italic":
                                    parseXamlItalic(ref sbParagraphBody, ref reader);
                                    break;

                                case "Underline":
                                    parseXamlUnderline(ref sbParagraphBody, ref reader);
                                    break;

                                case "LineBreak":
                                    parseXamlLineBreak(ref sbParagraphBody, ref reader);
                                    break;
                            }
                            break;
                        }

                        // no additonal tags should ever appear here, because
                        // the Paragraph contains only Runs and LineBreaks, 
                        // so no default processing is needed
                }
            }

            if (sbParagraphBody.Length == 0)
            {
                // An empty paragraph is written as a single line break rather than an empty p
                // element.
                sbHtml.Append("<br/>\n");
                readNext = false;
            }
            else
            {
                sbHtml.Append(sbParagraphHeader.ToString());
                sbHtml.Append(sbParagraphBody.ToString());
                sbHtml.Append("</p>");
                sbHtml.Append("\n");
                readNext = true;
            }
        }

        /// <summary>
        /// Actually, it converts the contents of Run element.
        /// </summary>
        /// <param name="sbHtml"></param>
        /// <param name="reader"></param>
        private void parseXamlRun(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            // Get the contents of Text attribute (note, that some Runs
            // don't have this attribute and hold their text as element
            // content instead, read below up to the Run's end tag)
            string strRunContents = reader.GetAttribute("Text");

            // The decoration attributes are read while the reader is still on the Run element
            StringBuilder sbRunStyle = new StringBuilder();
            parseDecoration(ref sbRunStyle, ref reader, false, false, false);
            if (strRunContents == null)
            {
                strRunContents = reader.ReadString();
            }

            if (strRunContents != null)
            {
                // Encoding must come before the newline replacement, or the inserted br tags would
                // be escaped.
                strRunContents = HtmlEncode(strRunContents);

                // Possibly dirty hack..
                // Encountered some <br/> characters in some Text values..
                // so do some replacement for such cases
                strRunContents = strRunContents.Replace("\r\n", "\n").Replace("\n", "<br/>\n");
                // A CRLF pair was made one LF above, so it gives one break like a lone CR.
                strRunContents = strRunContents.Replace("\r", "<br/>\n");

                // If we have any text decoration attribute, use "span" with Style attribute
                if (sbRunStyle.Length != 0)
                {
                    sbHtml.Append("<span " + sbRunStyle.ToString() + ">" + strRunContents + "</span>");
                }
                else
                {
                    sbHtml.Append(strRunContents);
                }
            }
        }

        private void parseXamlLineBreak(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            sbHtml.Append("<br/>\n");
        }

        private static string HtmlEncode(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&#39;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private void parseDecoration(
            ref StringBuilder sbHtml,
            ref System.Xml.XmlReader reader,
            bool bold,
            bool underline,
            bool italic)
        {
            string strStyle = null;

            // Attribute values are compared with exact case, so "bold" does not match.
            if (bold || (reader.GetAttribute("FontWeight") != null &&
                reader.GetAttribute("FontWeight") == "Bold"))
            {
                strStyle += " font-weight:600;";
            }

            if (underline || (reader.GetAttribute("TextDecorations") != null &&
    reader.GetAttribute("TextDecorations") == "Underline"))
            {
                strStyle += " text-decoration:underline;";
            }

            if (italic || (reader.GetAttribute("FontStyle") != null &&
    reader.GetAttribute("FontStyle") == "Italic"))
            {
                strStyle += " font-style:italic;";
            }

            if (reader.GetAttribute("FontSize") != null)
            {
                // The XAML size is written directly followed by "pt".
                strStyle += " font-size:" + HtmlEncode(reader.GetAttribute("FontSize")) + "pt;";
            }

            if (reader.GetAttribute("Foreground") != null)
            {
                // The color is written with no trailing semicolon, so it has to come last in the
                // style. XAML's #AARRGGBB puts the alpha first, which CSS does not read, so it is
                // written as #RRGGBB; other values are written as given.
                string strColor = reader.GetAttribute("Foreground");
                if (strColor.Length == 9 && strColor.StartsWith("#"))
                {
                    strColor = "#" + strColor.Substring(3);
                }
                strStyle += " color:" + HtmlEncode(strColor);
            }

            // strStyle stays null when no decoration applies, which keeps a plain run from being
            // wrapped in a span.
            if (strStyle != null)
            {
                sbHtml.Append(" style=\"" + strStyle + "\"");
            }
        }

        private void parseXamlSpanGeneric(
            ref StringBuilder sbHtml,
            ref XmlReader reader,
            bool bold,
            bool underline,
            bool italic)
        {
            // Nested spans and hyperlinks recurse through this depth check. Each level returns
            // when it reaches its own end tag, and the caller's loop then reads past that node.
            int ownerElementDepth = reader.Depth;
            // A self-closing element has no children, and its next sibling is left for the caller.
            bool isEmptyElement = reader.IsEmptyElement;

            sbHtml.Append("<span");
            // Process the decoration attributes
            parseDecoration(ref sbHtml, ref reader, bold, underline, italic);
            sbHtml.Append(">");

            // Until reader.Read() is true we have node to proccess..
            while (!isEmptyElement && reader.Read())
            {
                // We ave our contents only in Span depth + 1 - exit otherwise
                if (reader.Depth != ownerElementDepth + 1)
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                // 2 important elements to recognize:
                                // Run and LineBreak
                                case "Run":
                                    parseXamlRun(ref sbHtml, ref reader);
                                    break;

                                case "Span":
                                    parseXamlSpan(ref sbHtml, ref reader);
                                    break;

                                case "Bold":
                                    parseXamlBold(ref sbHtml, ref reader);
                                    break;

                                case "Hyperlink":
                                    parseXamlHyperlink(ref sbHtml, ref reader);
                                    break;

                                case "Italic":
                                    parseXamlItalic(ref sbHtml, ref reader);
                                    break;

                                case "Underline":
                                    parseXamlUnderline(ref sbHtml, ref reader);
                                    break;

                                case "LineBreak":
                                    parseXamlLineBreak(ref sbHtml, ref reader);
                                    break;
                            }
                            break;
                        }

                        // no additonal tags should ever appear here, because
                        // the Span contains only Runs and LineBreaks, 
                        // so no default processing is needed
                }
            }

            sbHtml.Append("</span>\n");
        }

        private void parseXamlSpan(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            parseXamlSpanGeneric(ref sbHtml, ref reader, false, false, false);
        }

        private void parseXamlBold(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            parseXamlSpanGeneric(ref sbHtml, ref reader, true, false, false);
        }

        private void parseXamlUnderline(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            parseXamlSpanGeneric(ref sbHtml, ref reader, false, true, false);
        }

        private void parseXamlItalic(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            parseXamlSpanGeneric(ref sbHtml, ref reader, false, false, true);
        }

        private void parseXamlHyperlink(ref StringBuilder sbHtml, ref XmlReader reader)
        {
            string strHyperlinkTarget = reader.GetAttribute("TargetName");
            string strAddress = reader.GetAttribute("NavigateUri");

            string strHyperlinkAttributes = "";

            if (strHyperlinkTarget != null)
            {
                strHyperlinkAttributes += " target=\"" + HtmlEncode(strHyperlinkTarget) + "\"";
            }
            else
            {
                // A missing TargetName opens the link in a window named "_new", not the standard
                // "_blank".
                strHyperlinkAttributes += " target=\"_new\"";
            }

            if (strAddress != null)
            {
                // A link without NavigateUri is still written as an anchor, but with no href
                // attribute.
                strHyperlinkAttributes += " href=\"" + HtmlEncode(strAddress) + "\"";
            }

            int ownerElementDepth = reader.Depth;

            sbHtml.Append("<a");
            sbHtml.Append(strHyperlinkAttributes);
            sbHtml.Append(">");

            while (reader.Read())
            {
                if (reader.Depth != ownerElementDepth + 1)
                {
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                // 2 important elements to recognize:
                                // Run and LineBreak
                                case "Run":
                                    parseXamlRun(ref sbHtml, ref reader);
                                    break;

                                case "Span":
                                    parseXamlSpan(ref sbHtml, ref reader);
                                    break;

                                case "Bold":
                                    parseXamlBold(ref sbHtml, ref reader);
                                    break;

                                case "Hyperlink":
                                    parseXamlHyperlink(ref sbHtml, ref reader);
                                    break;

                                case "Italic":
                                    parseXamlItalic(ref sbHtml, ref reader);
                                    break;

                                case "Underline":
                                    parseXamlUnderline(ref sbHtml, ref reader);
                                    break;

                                case "LineBreak":
                                    parseXamlLineBreak(ref sbHtml, ref reader);
                                    break;
                            }
                            break;
                        }

                        // no additonal tags should ever appear here, because
                        // the Span contains only Runs and LineBreaks, 
                        // so no default processing is needed
                }
            }

            sbHtml.Append("</a>\n");
        }
    }
}
