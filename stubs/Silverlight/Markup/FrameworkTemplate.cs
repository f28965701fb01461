// Stand-in for Silverlight's FrameworkTemplate, DataTemplate and ControlTemplate.
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Keeps its content as markup (with the namespaces in scope) and builds a new tree on demand.
    /// </summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        // The single content element, the source lines for error positions, the objects whose
        // resources were in scope where the template was written, and the root for events.
        internal XElement Content;
        internal string[] SourceLines;
        internal List<object> Scopes;
        internal object EventRoot;

        internal DependencyObject LoadContent(DependencyObject templatedParent)
        {
            if (Content == null)
            {
                return null;
            }

            object result = new XamlLoader(SourceLines, EventRoot, templatedParent, Scopes).LoadRoot(Content);
            DependencyObject d = result as DependencyObject;

            if (d == null)
            {
                throw new XamlParseException("The template content must be a DependencyObject.");
            }

            return d;
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return LoadContent(null);
        }
    }
}

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
