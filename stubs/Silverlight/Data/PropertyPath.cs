// Stand-in for Silverlight's System.Windows.PropertyPath.
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    /// <summary>
    /// A binding path: "A.B", "A[0]", "(prefix:Type.Prop)", or "" / "." for the source itself.
    /// </summary>
    public sealed class PropertyPath
    {
        List<PathStep> _steps;

        /// <summary>
        /// Only a path string can be given here; Silverlight also has a constructor taking a
        /// DependencyProperty and one taking path parameters after the string.
        /// </summary>
        public PropertyPath(string path)
        {
            Path = path ?? string.Empty;
        }

        public string Path { get; private set; }

        // Maps a XAML prefix ("" for the default) to its namespace; set when parsed from XAML.
        internal Func<string, string> NamespaceResolver;

        internal List<PathStep> Steps
        {
            get { return _steps ?? (_steps = Parse()); }
        }

        List<PathStep> Parse()
        {
            List<PathStep> steps = new List<PathStep>();
            string path = Path.Trim();
            int i = 0;

            while (i < path.Length)
            {
                char c = path[i];

                if (c == '.' || char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == '[')
                {
                    int end = path.IndexOf(c == '(' ? ')' : ']', i);

                    if (end < 0)
                    {
                        throw new ArgumentException(string.Format("The path '{0}' is not closed.", Path));
                    }

                    string inner = path.Substring(i + 1, end - i - 1).Trim();
                    steps.Add(c == '(' ? Attached(inner) : new PathStep { Index = inner });
                    i = end + 1;
                }
                else
                {
                    int start = i;

                    while (i < path.Length && path[i] != '.' && path[i] != '[' && path[i] != '(')
                    {
                        i++;
                    }

                    steps.Add(new PathStep { Name = path.Substring(start, i - start).Trim() });
                }
            }

            return steps;
        }

        PathStep Attached(string text)
        {
            int dot = text.LastIndexOf('.');

            if (dot < 0)
            {
                return new PathStep { Name = text };
            }

            string typeName = text.Substring(0, dot);
            string name = text.Substring(dot + 1);
            Type owner;
            int colon = typeName.IndexOf(':');

            if (NamespaceResolver != null)
            {
                string ns = NamespaceResolver(colon < 0 ? string.Empty : typeName.Substring(0, colon));
                owner = ns != null ? XamlReader.ResolveType(ns, typeName.Substring(colon + 1)) : null;
            }
            else
            {
                owner = XamlReader.TypeFromQualifiedName(typeName.Substring(colon + 1), null);
            }

            DependencyProperty dp = owner != null ? XamlReader.FindDependencyProperty(owner, name) : null;

            if (dp == null)
            {
                throw new ArgumentException(string.Format("The attached property '{0}' in path '{1}' was not found.", text, Path));
            }

            return new PathStep { Name = name, Property = dp };
        }
    }

    /// <summary>
    /// One step of a path: a property name, an attached property, or an indexer.
    /// </summary>
    internal sealed class PathStep
    {
        internal string Name;
        internal string Index;
        internal DependencyProperty Property;
    }
}
