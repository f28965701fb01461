// Stand-in for Silverlight's XAML object writer: builds one tree of objects from parsed markup.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal sealed class XamlLoader
    {
        /// <summary>
        /// Attributes and elements in these namespaces are always skipped, whether or not
        /// mc:Ignorable lists their prefix, unlike Silverlight, which skips only namespaces that
        /// the markup declares ignorable.
        /// </summary>
        static readonly string[] _ignoredNamespaces = { "http://schemas.microsoft.com/expression/blend/2008", "http://schemas.openxmlformats.org/markup-compatibility/2006", "http://www.w3.org/XML/1998/namespace" };

        readonly string[] _lines;
        readonly object _root;
        readonly DependencyObject _templatedParent;
        readonly List<object> _outer;
        readonly List<object> _stack = new List<object>();
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly List<BindingExpression> _bindings = new List<BindingExpression>();

        internal XamlLoader(string[] lines, object root, DependencyObject templatedParent, List<object> outerScopes)
        {
            _lines = lines;
            _root = root;
            _templatedParent = templatedParent;
            _outer = outerScopes ?? new List<object>();
        }

        internal object LoadRoot(XElement element)
        {
            object result = LoadObject(element, true);

            if (_names.Count > 0 && result != null)
            {
                XamlReader.RegisterNameScope(result, _names);
            }

            // ElementName bindings can resolve once the whole tree exists.
            foreach (BindingExpression expression in _bindings)
            {
                expression.Refresh();
            }

            return result;
        }

        #region Objects

        object LoadObject(XElement element, bool isRoot)
        {
            Type type = TypeOf(element.Name, element);
            List<XElement> children = element.Elements().Where(e => !Ignored(e.Name.NamespaceName)).ToList();
            string text = TextOf(element);
            Member content = ContentMember(type);
            object obj;

            if (isRoot && _root != null)
            {
                if (!type.IsInstanceOfType(_root))
                {
                    throw Error(element, string.Format("The root element '{0}' does not match {1}.", element.Name.LocalName, _root.GetType()), null);
                }

                obj = _root;
            }
            else if (content == null && children.Count == 0 && (text != null || !HasDefaultConstructor(type)) && !typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                // A type without content property is made from its text, as <sys:String>a</sys:String>.
                XAttribute other = element.Attributes().FirstOrDefault(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName != XamlReader.XamlNs && !Ignored(a.Name.NamespaceName));

                if (other != null)
                {
                    throw Error(other, string.Format("The attribute '{0}' cannot be set on a {1} written as text.", other.Name.LocalName, type.Name), null);
                }

                try
                {
                    return XamlReader.ConvertText(text ?? string.Empty, type, null, element, null);
                }
                catch (Exception e)
                {
                    throw Wrap(element, e);
                }
            }
            else
            {
                try
                {
                    obj = XamlReader.Invoke(() => Activator.CreateInstance(type));
                }
                catch (Exception e)
                {
                    throw Wrap(element, e);
                }
            }

            ISupportInitialize initialize = obj as ISupportInitialize;

            if (initialize != null)
            {
                initialize.BeginInit();
            }

            if (_templatedParent != null && obj is DependencyObject)
            {
                XamlReader.SetTemplatedParent((DependencyObject)obj, _templatedParent);
            }

            _stack.Add(obj);

            try
            {
                SetAttributes(element, obj);

                if (obj is FrameworkTemplate)
                {
                    KeepTemplate(element, (FrameworkTemplate)obj, children);
                }
                else
                {
                    SetChildren(element, obj, content);
                }
            }
            finally
            {
                _stack.RemoveAt(_stack.Count - 1);
            }

            if (initialize != null)
            {
                try
                {
                    initialize.EndInit();
                }
                catch (Exception e)
                {
                    throw Wrap(element, e);
                }
            }

            return obj;
        }

        void KeepTemplate(XElement element, FrameworkTemplate template, List<XElement> children)
        {
            List<XElement> content = children.Where(c => !IsPropertyElement(c)).ToList();

            foreach (XElement propertyElement in children.Where(IsPropertyElement))
            {
                SetPropertyElement(template, propertyElement);
            }

            if (content.Count > 1)
            {
                throw Error(content[1], "A template can hold only one root element.", null);
            }

            template.Content = content.FirstOrDefault();
            template.SourceLines = _lines;
            template.Scopes = _outer.Concat(_stack).ToList();
            template.EventRoot = _root;
        }

        void SetAttributes(XElement element, object obj)
        {
            // Setter.Property is read before Setter.Value, which is converted to its type.
            IEnumerable<XAttribute> attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration && !Ignored(a.Name.NamespaceName))
                .OrderBy(a => a.Name.LocalName == "Property" && a.Name.Namespace == XNamespace.None ? 0 : 1);

            foreach (XAttribute attribute in attributes)
            {
                try
                {
                    if (attribute.Name.NamespaceName == XamlReader.XamlNs)
                    {
                        if (attribute.Name.LocalName == "Name")
                        {
                            SetName(obj, attribute.Value, attribute);
                        }

                        // x:Key is read by the dictionary; x:Class, x:Uid and the rest are ignored.
                        continue;
                    }

                    SetAttribute(element, obj, attribute);
                }
                catch (Exception e)
                {
                    throw Wrap(attribute, e);
                }
            }
        }

        void SetAttribute(XElement element, object obj, XAttribute attribute)
        {
            string local = attribute.Name.LocalName;
            int dot = local.LastIndexOf('.');
            Type owner = null;
            string name = local;

            if (dot > 0)
            {
                string ns = attribute.Name.NamespaceName.Length == 0 ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName;
                owner = TypeOf(XName.Get(local.Substring(0, dot), ns), attribute);
                name = local.Substring(dot + 1);
            }
            else if (attribute.Name.NamespaceName.Length > 0)
            {
                throw Error(attribute, string.Format("The attribute '{0}' is not known.", attribute.Name), null);
            }
            else
            {
                EventInfo eventInfo = obj.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.Instance);

                if (eventInfo != null)
                {
                    WireEvent(obj, eventInfo, attribute);

                    return;
                }
            }

            Member member = ResolveMember(obj, owner, name, attribute);
            Assign(obj, member, AttributeValue(attribute.Value, element, attribute), element, attribute);
        }

        void WireEvent(object obj, EventInfo eventInfo, XAttribute attribute)
        {
            if (_root == null)
            {
                throw Error(attribute, string.Format("The event '{0}' cannot be set here: only markup loaded for a class can wire events.", eventInfo.Name), null);
            }

            MethodInfo method = null;

            for (Type t = _root.GetType(); t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == attribute.Value);
            }

            if (method == null)
            {
                throw Error(attribute, string.Format("The handler '{0}' was not found on {1}.", attribute.Value, _root.GetType()), null);
            }

            Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, _root, method);
            XamlReader.Invoke(() => eventInfo.GetAddMethod(true).Invoke(obj, new object[] { handler }));
        }

        void SetName(object obj, string name, XObject at)
        {
            if (_names.ContainsKey(name))
            {
                throw Error(at, string.Format("The name '{0}' is already used in this scope.", name), null);
            }

            _names.Add(name, obj);
            PropertyInfo property = XamlReader.FindProperty(obj.GetType(), "Name");

            if (property != null && property.PropertyType == typeof(string) && property.GetSetMethod() != null)
            {
                XamlReader.Invoke(() => { property.SetValue(obj, name); return null; });
            }
        }

        void SetChildren(XElement element, object obj, Member content)
        {
            List<XElement> contentElements = element.Elements().Where(e => !Ignored(e.Name.NamespaceName) && !IsPropertyElement(e)).ToList();
            bool contentSet = false;

            foreach (XNode node in element.Nodes())
            {
                XElement child = node as XElement;
                XText text = node as XText;

                try
                {
                    if (child != null && !Ignored(child.Name.NamespaceName))
                    {
                        if (IsPropertyElement(child))
                        {
                            SetPropertyElement(obj, child);
                        }
                        else if (content != null)
                        {
                            contentSet = AddToMember(obj, content, child, contentElements.Count, contentSet);
                        }
                        else if (IsCollection(obj))
                        {
                            AddToCollection(obj, LoadObject(child, false), child);
                        }
                        else
                        {
                            throw Error(child, string.Format("{0} does not take content.", obj.GetType().Name), null);
                        }
                    }
                    else if (text != null && Normalize(text.Value) != null)
                    {
                        // Whitespace collapses to one space, kept only between text and elements.
                        string value = System.Text.RegularExpressions.Regex.Replace(text.Value, @"\s+", " ");
                        value = node == element.FirstNode ? value.TrimStart() : value;
                        AddText(obj, content, node == element.LastNode ? value.TrimEnd() : value, element, text);
                    }
                }
                catch (Exception e)
                {
                    throw Wrap((XObject)child ?? element, e);
                }
            }
        }

        void SetPropertyElement(object obj, XElement element)
        {
            string local = element.Name.LocalName;
            int dot = local.LastIndexOf('.');
            Type owner = TypeOf(XName.Get(local.Substring(0, dot), element.Name.NamespaceName), element);
            Member member = ResolveMember(obj, owner, local.Substring(dot + 1), element);
            List<XElement> children = element.Elements().Where(e => !Ignored(e.Name.NamespaceName)).ToList();
            bool set = false;

            if (children.Count == 0)
            {
                string text = TextOf(element);

                if (text != null)
                {
                    Assign(obj, member, text, element, element);
                }

                return;
            }

            foreach (XElement child in children)
            {
                set = AddToMember(obj, member, child, children.Count, set);
            }
        }

        /// <summary>
        /// Adds a child to the member's collection or dictionary, or sets it as the member's value.
        /// Returns true when the member's value was set.
        /// </summary>
        bool AddToMember(object obj, Member member, XElement child, int count, bool alreadySet)
        {
            object current = member.CanGet ? member.Get(obj) : null;

            if (current == null && count > 1 && member.CanSet && IsCollectionType(member.Type) && HasDefaultConstructor(member.Type))
            {
                current = Activator.CreateInstance(member.Type);
                member.Set(obj, current);
            }

            object item = LoadObject(child, false);

            // A keyed child goes into the dictionary even when it is a dictionary itself.
            if (current != null && IsCollection(current) && !(count == 1 && member.CanSet && member.Type.IsInstanceOfType(item) && !(current is IDictionary && child.Attribute(XName.Get("Key", XamlReader.XamlNs)) != null)))
            {
                AddToCollection(current, item, child);

                return alreadySet;
            }

            if (alreadySet)
            {
                throw Error(child, string.Format("The property '{0}' is set more than once.", member.Name), null);
            }

            Assign(obj, member, ProvideValue(item), child, child);

            return true;
        }

        void AddToCollection(object collection, object item, XElement child)
        {
            item = ProvideValue(item);
            IDictionary dictionary = collection as IDictionary;
            IList list = collection as IList;

            if (dictionary != null)
            {
                dictionary.Add(KeyOf(child, item), item);
            }
            else if (list != null)
            {
                list.Add(item);
            }
            else
            {
                MethodInfo add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);

                if (add == null)
                {
                    throw Error(child, string.Format("{0} cannot take items.", collection.GetType().Name), null);
                }

                XamlReader.Invoke(() => add.Invoke(collection, new[] { XamlReader.ChangeType(item, add.GetParameters()[0].ParameterType, null) }));
            }
        }

        object KeyOf(XElement child, object item)
        {
            XAttribute key = child.Attribute(XName.Get("Key", XamlReader.XamlNs));

            if (key != null)
            {
                return AttributeValue(key.Value, child, key);
            }

            Style style = item as Style;

            if (style != null && style.TargetType != null)
            {
                return style.TargetType;
            }

            XAttribute name = child.Attribute(XName.Get("Name", XamlReader.XamlNs));

            if (name != null)
            {
                return name.Value;
            }

            throw Error(child, "An item of a dictionary needs an x:Key.", null);
        }

        void AddText(object obj, Member content, string text, XElement element, XText at)
        {
            if (content != null)
            {
                object current = content.CanGet ? content.Get(obj) : null;

                if (current is IList && !content.Type.IsAssignableFrom(typeof(string)))
                {
                    ((IList)current).Add(TextItem(current, text, element));
                }
                else
                {
                    Assign(obj, content, text, element, element);
                }
            }
            else if (obj is IList)
            {
                ((IList)obj).Add(text);
            }
            else
            {
                throw Error(element, string.Format("{0} does not take text content.", obj.GetType().Name), null);
            }
        }

        /// <summary>
        /// Text inside a typed collection becomes an item: converted, or an item with a Text
        /// property (as a Run in TextBlock.Inlines).
        /// </summary>
        static object TextItem(object collection, string text, XElement scope)
        {
            Type listType = collection.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            Type itemType = listType != null ? listType.GetGenericArguments()[0] : typeof(object);

            if (itemType.IsAssignableFrom(typeof(string)))
            {
                return text;
            }

            PropertyInfo textProperty = XamlReader.FindProperty(itemType, "Text");

            if (!itemType.IsAbstract && HasDefaultConstructor(itemType) && textProperty != null && textProperty.CanWrite)
            {
                object item = Activator.CreateInstance(itemType);
                textProperty.SetValue(item, text);

                return item;
            }

            return XamlReader.ConvertText(text, itemType, null, scope, null);
        }

        #endregion

        #region Members and values

        Member ResolveMember(object obj, Type owner, string name, XObject at)
        {
            Type type = obj.GetType();
            Member member = new Member { Name = name, Owner = owner };

            if (owner == null || owner.IsAssignableFrom(type))
            {
                member.Clr = XamlReader.FindProperty(type, name);

                if (member.Clr != null)
                {
                    member.Type = member.Clr.PropertyType;

                    return member;
                }
            }

            if (owner != null)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                member.Getter = owner.GetMethods(flags).FirstOrDefault(m => m.Name == "Get" + name && m.GetParameters().Length == 1);
                member.Setter = owner.GetMethods(flags).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            }

            member.Dp = XamlReader.FindDependencyProperty(owner ?? type, name);
            member.Type = member.Setter != null ? member.Setter.GetParameters()[1].ParameterType : member.Getter != null ? member.Getter.ReturnType : member.Dp != null ? member.Dp.PropertyType : null;

            if (member.Type == null || (member.Getter == null && member.Setter == null && !(obj is DependencyObject)))
            {
                throw Error(at, string.Format("The property '{0}' was not found on {1}.", name, owner ?? type), null);
            }

            return member;
        }

        /// <summary>
        /// Sets a member from text or an object: bindings go to the dependency property, markup
        /// extensions give their value, and everything else is converted to the member's type.
        /// </summary>
        void Assign(object obj, Member member, object value, XElement scope, XObject at)
        {
            BindingBase binding = value as BindingBase;
            Setter setter = obj as Setter;

            if (binding != null && setter == null)
            {
                // A binding goes to the dependency property; a plain Binding-typed property keeps it.
                DependencyObject target = obj as DependencyObject;
                DependencyProperty dp = target != null ? member.GetDependencyProperty(obj) : null;

                if (dp != null)
                {
                    _bindings.Add(BindingOperations.SetBinding(target, dp, binding, _templatedParent ?? XamlReader.GetTemplatedParent(target), _names));

                    return;
                }

                if (!member.Type.IsInstanceOfType(binding))
                {
                    throw Error(at, string.Format("A binding can only be set on a dependency property ('{0}').", member.Name), null);
                }
            }

            Type type = member.Type;

            if (setter != null && member.Name == "Value" && setter.Property != null)
            {
                type = setter.Property.PropertyType;
            }

            string text = value as string;
            object converted = text != null && binding == null
                ? XamlReader.ConvertText(text, type, member.Attributes, scope, StyleTarget())
                : binding != null ? value : XamlReader.ChangeType(value, type, null);
            member.Set(obj, converted);
        }

        object AttributeValue(string text, XElement scope, XObject at)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                return text.Substring(2);
            }

            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                return Extension(text, scope, at);
            }

            return text;
        }

        Type StyleTarget()
        {
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                Style style = _stack[i] as Style;

                if (style != null)
                {
                    return style.TargetType;
                }
            }

            return null;
        }

        static object ProvideValue(object value)
        {
            if (value == null || value is BindingBase)
            {
                return value;
            }

            Type extension = value.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Xaml.IMarkupExtension<>));

            if (extension == null)
            {
                return value;
            }

            return XamlReader.Invoke(() => extension.GetMethod("ProvideValue").Invoke(value, new object[] { NoServices.Instance }));
        }

        sealed class NoServices : IServiceProvider
        {
            internal static readonly NoServices Instance = new NoServices();

            /// <summary>
            /// Every service request gives null, so a custom markup extension gets no target
            /// object, target property, type resolver or root object here; Silverlight 5 passes a
            /// provider that supplies these.
            /// </summary>
            public object GetService(Type serviceType)
            {
                return null;
            }
        }

        #endregion

        #region Markup extensions

        /// <summary>
        /// Reads "{Name positional, Key=Value, Key={Nested}}" and gives the extension's value.
        /// </summary>
        object Extension(string text, XElement scope, XObject at)
        {
            string inner = text.Trim();

            if (!inner.EndsWith("}", StringComparison.Ordinal))
            {
                throw Error(at, string.Format("The markup extension '{0}' is not closed.", text), null);
            }

            inner = inner.Substring(1, inner.Length - 2).Trim();
            int space = 0;

            while (space < inner.Length && !char.IsWhiteSpace(inner[space]) && inner[space] != ',')
            {
                space++;
            }

            string qualifiedName = inner.Substring(0, space);
            List<KeyValuePair<string, string>> arguments = SplitArguments(inner.Substring(space), at);
            List<string> positional = arguments.Where(a => a.Key == null).Select(a => a.Value).ToList();
            int colon = qualifiedName.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
            string name = qualifiedName.Substring(colon + 1);

            if (ns == null)
            {
                throw Error(at, string.Format("The namespace prefix of '{0}' is not defined.", qualifiedName), null);
            }

            if (ns == XamlReader.XamlNs)
            {
                switch (name)
                {
                    case "Null":
                    case "NullExtension":
                        return null;
                    case "Type":
                    case "TypeExtension":
                        return XamlReader.TypeFromQualifiedName(positional.FirstOrDefault() ?? arguments.First(a => a.Key == "TypeName").Value, scope);
                }

                throw Error(at, string.Format("The markup extension 'x:{0}' is not supported.", name), null);
            }

            object extension;
            string positionalProperty = null;

            switch (ns == XamlReader.PresentationNs || ns == XNamespace.None ? name : null)
            {
                case "StaticResource":
                    return FindResource(positional.FirstOrDefault() ?? arguments.First(a => a.Key == "ResourceKey").Value, at);
                case "Binding":
                    extension = new Binding();
                    positionalProperty = "Path";
                    break;
                case "TemplateBinding":
                    // TemplateBinding becomes an ordinary one-way Binding whose source is the
                    // templated parent, so named arguments can set any Binding property;
                    // Silverlight builds a separate template binding expression instead.
                    extension = new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Mode = BindingMode.OneWay };
                    positionalProperty = "Path";
                    break;
                case "RelativeSource":
                    extension = new RelativeSource();
                    positionalProperty = "Mode";
                    break;
                default:
                    extension = CustomExtension(ns.NamespaceName, name, positional, scope, at);
                    positional.Clear();
                    break;
            }

            if (positional.Count > (positionalProperty != null ? 1 : 0))
            {
                throw Error(at, string.Format("Too many positional arguments for '{0}'.", name), null);
            }

            foreach (KeyValuePair<string, string> argument in arguments)
            {
                string property = argument.Key ?? positionalProperty;

                if (argument.Key == null && positionalProperty == null)
                {
                    continue;
                }

                Member member = ResolveMember(extension, null, property, at);
                object value = ArgumentValue(argument.Value, scope, at);
                string valueText = value as string;
                member.Set(extension, valueText != null ? XamlReader.ConvertText(valueText, member.Type, member.Attributes, scope, StyleTarget()) : XamlReader.ChangeType(value, member.Type, null));
            }

            return ProvideValue(extension);
        }

        object CustomExtension(string ns, string name, List<string> positional, XElement scope, XObject at)
        {
            Type type = XamlReader.ResolveType(ns, name + "Extension") ?? XamlReader.ResolveType(ns, name);

            if (type == null)
            {
                throw Error(at, string.Format("The markup extension '{0}' was not found in XML namespace '{1}'.", name, ns), null);
            }

            ConstructorInfo constructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == positional.Count);

            if (constructor == null)
            {
                throw Error(at, string.Format("{0} has no constructor taking {1} argument(s).", type.Name, positional.Count), null);
            }

            object[] values = constructor.GetParameters().Select((p, i) =>
            {
                object v = ArgumentValue(positional[i], scope, at);
                return v is string ? XamlReader.ConvertText((string)v, p.ParameterType, null, scope, null) : XamlReader.ChangeType(v, p.ParameterType, null);
            }).ToArray();

            return XamlReader.Invoke(() => constructor.Invoke(values));
        }

        object ArgumentValue(string text, XElement scope, XObject at)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                return text.Substring(2);
            }

            return text.StartsWith("{", StringComparison.Ordinal) ? Extension(text, scope, at) : text;
        }

        /// <summary>
        /// Splits "a, B=c, D={E f, g}" at top-level commas; quotes group and backslash escapes.
        /// </summary>
        List<KeyValuePair<string, string>> SplitArguments(string text, XObject at)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            System.Text.StringBuilder current = new System.Text.StringBuilder();
            string key = null;
            int depth = 0;
            char quote = '\0';
            bool quoted = false;

            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';

                if (i < text.Length && c == '\\' && i + 1 < text.Length)
                {
                    // An escaped "{" at the start keeps the value literal.
                    if (current.ToString().Trim().Length == 0 && text[i + 1] == '{')
                    {
                        current.Clear().Append("{}");
                    }

                    current.Append(text[++i]);
                }
                else if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if ((c == '\'' || c == '"') && depth == 0 && current.ToString().Trim().Length == 0)
                {
                    quote = c;
                    quoted = true;
                    current.Clear();
                }
                else if (c == '{' || c == '}')
                {
                    depth += c == '{' ? 1 : -1;
                    current.Append(c);
                }
                else if (c == '=' && depth == 0 && key == null)
                {
                    key = current.ToString().Trim();
                    current.Clear();
                    quoted = false;
                }
                else if (c == ',' && depth == 0)
                {
                    string value = quoted ? current.ToString() : current.ToString().Trim();

                    if (key != null || value.Length > 0 || quoted)
                    {
                        result.Add(new KeyValuePair<string, string>(key, value));
                    }
                    else if (i < text.Length)
                    {
                        throw Error(at, "An argument of the markup extension is empty.", null);
                    }

                    current.Clear();
                    key = null;
                    quoted = false;
                }
                else
                {
                    current.Append(c);
                }
            }

            if (depth != 0 || quote != '\0')
            {
                throw Error(at, "The markup extension has unbalanced braces or quotes.", null);
            }

            return result;
        }

        /// <summary>
        /// StaticResource: the dictionaries of the objects being loaded from the innermost
        /// outwards, those where a template was written, then the application's resources.
        /// </summary>
        object FindResource(string key, XObject at)
        {
            object value;

            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                if (TryResource(_stack[i], key, out value))
                {
                    return value;
                }
            }

            for (int i = _outer.Count - 1; i >= 0; i--)
            {
                if (TryResource(_outer[i], key, out value))
                {
                    return value;
                }
            }

            Application application = null;

            try
            {
                application = Application.Current;
            }
            catch (Exception)
            {
            }

            if (application != null && TryResource(application, key, out value))
            {
                return value;
            }

            throw Error(at, string.Format("Cannot find a Resource with the Name/Key {0}.", key), null);
        }

        static bool TryResource(object scope, string key, out object value)
        {
            IDictionary dictionary = scope as IDictionary;

            if (dictionary == null && scope is FrameworkElement)
            {
                dictionary = ((FrameworkElement)scope).Resources;
            }
            else if (dictionary == null && scope is Application)
            {
                dictionary = ((Application)scope).Resources;
            }

            value = null;

            if (dictionary != null && dictionary.Contains(key))
            {
                value = dictionary[key];

                return true;
            }

            return false;
        }

        #endregion

        #region Helpers

        Type TypeOf(XName name, XObject at)
        {
            Type type = XamlReader.ResolveType(name.NamespaceName, name.LocalName);

            if (type == null)
            {
                throw Error(at, string.Format("The tag '{0}' does not exist in XML namespace '{1}'.", name.LocalName, name.NamespaceName), null);
            }

            return type;
        }

        static Member ContentMember(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                ContentPropertyAttribute attribute = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).FirstOrDefault() as ContentPropertyAttribute;

                if (attribute != null)
                {
                    PropertyInfo property = XamlReader.FindProperty(type, attribute.Name);

                    return property != null ? new Member { Name = property.Name, Clr = property, Type = property.PropertyType } : null;
                }
            }

            return null;
        }

        static bool IsPropertyElement(XElement element)
        {
            return element.Name.LocalName.IndexOf('.') > 0;
        }

        static bool Ignored(string ns)
        {
            return Array.IndexOf(_ignoredNamespaces, ns) >= 0;
        }

        static bool IsCollection(object value)
        {
            return value is IList || value is IDictionary || (!(value is string) && value is IEnumerable && value.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1));
        }

        static bool IsCollectionType(Type type)
        {
            return typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type);
        }

        static bool HasDefaultConstructor(Type type)
        {
            return !type.IsAbstract && (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null);
        }

        static string TextOf(XElement element)
        {
            string text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value));

            return Normalize(text);
        }

        static string Normalize(string text)
        {
            string normalized = string.Join(" ", text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            return normalized.Length > 0 ? normalized : null;
        }

        XamlParseException Wrap(XObject at, Exception e)
        {
            XamlParseException parse = e as XamlParseException;

            if (parse != null && parse.LineNumber > 0)
            {
                return parse;
            }

            return Error(at, e.Message, parse != null ? parse.InnerException : e);
        }

        /// <summary>
        /// An error at an element (its name) or an attribute (the quote opening its value).
        /// </summary>
        XamlParseException Error(XObject at, string message, Exception inner)
        {
            IXmlLineInfo info = at;
            int line = 0;
            int position = 0;

            if (info != null && info.HasLineInfo())
            {
                line = info.LineNumber;
                position = info.LinePosition;

                if (at is XAttribute && _lines != null && line <= _lines.Length)
                {
                    string source = _lines[line - 1];
                    int i = position - 1;

                    while (i < source.Length && source[i] != '=')
                    {
                        i++;
                    }

                    i++;

                    while (i < source.Length && char.IsWhiteSpace(source[i]))
                    {
                        i++;
                    }

                    if (i < source.Length)
                    {
                        position = i + 1;
                    }
                }
            }

            return new XamlParseException(message, line, position, inner);
        }

        #endregion

        /// <summary>
        /// A CLR property, an attached property (static Get/Set) or a bare dependency property.
        /// </summary>
        sealed class Member
        {
            internal string Name;
            internal Type Owner;
            internal Type Type;
            internal PropertyInfo Clr;
            internal MethodInfo Getter;
            internal MethodInfo Setter;
            internal DependencyProperty Dp;

            internal bool CanGet
            {
                get { return Clr != null ? Clr.GetGetMethod() != null : Getter != null || Dp != null; }
            }

            internal bool CanSet
            {
                get { return Clr != null ? Clr.GetSetMethod() != null : Setter != null || Dp != null; }
            }

            internal ICustomAttributeProvider Attributes
            {
                get { return (ICustomAttributeProvider)Clr ?? (ICustomAttributeProvider)Getter ?? Setter; }
            }

            internal object Get(object obj)
            {
                if (Clr != null)
                {
                    return XamlReader.Invoke(() => Clr.GetValue(obj));
                }

                if (Getter != null)
                {
                    return XamlReader.Invoke(() => Getter.Invoke(null, new[] { obj }));
                }

                return ((DependencyObject)obj).GetValue(Dp);
            }

            internal void Set(object obj, object value)
            {
                if (Clr != null)
                {
                    if (Clr.GetSetMethod() == null)
                    {
                        throw new InvalidOperationException(string.Format("The property '{0}' is read-only.", Name));
                    }

                    XamlReader.Invoke(() => { Clr.SetValue(obj, value); return null; });
                }
                else if (Setter != null)
                {
                    XamlReader.Invoke(() => Setter.Invoke(null, new[] { obj, value }));
                }
                else if (Dp != null && obj is DependencyObject)
                {
                    ((DependencyObject)obj).SetValue(Dp, value);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("The property '{0}' cannot be set.", Name));
                }
            }

            internal DependencyProperty GetDependencyProperty(object obj)
            {
                return Dp ?? XamlReader.FindDependencyProperty(Owner ?? obj.GetType(), Name);
            }
        }
    }
}
