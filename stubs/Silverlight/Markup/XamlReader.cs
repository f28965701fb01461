// Stand-in for Silverlight's System.Windows.Markup.XamlReader (plus the loader's type lookup and value conversion).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Builds objects from XAML text.
    /// </summary>
    public static class XamlReader
    {
        internal const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static Dictionary<string, Type> _presentationTypes;
        static readonly ConditionalWeakTable<object, Dictionary<string, object>> _nameScopes = new ConditionalWeakTable<object, Dictionary<string, object>>();
        static readonly ConditionalWeakTable<DependencyObject, DependencyObject> _templatedParents = new ConditionalWeakTable<DependencyObject, DependencyObject>();
        static readonly string[] _preferredNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Documents", "System.Windows.Controls.Primitives", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Data", "System.Windows.Input" };

        public static object Load(string xaml)
        {
            return Parse(xaml, null);
        }

        /// <summary>
        /// Loads markup whose root element stands for an existing object (x:Class); event
        /// attributes are wired to that object's methods.
        /// </summary>
        internal static object LoadInto(object root, string xaml)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            return Parse(xaml, root);
        }

        static object Parse(string xaml, object root)
        {
            if (xaml == null)
            {
                throw new ArgumentNullException("xaml");
            }

            XDocument document;

            try
            {
                document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                throw new XamlParseException(e.Message, e.LineNumber, e.LinePosition, e);
            }

            string[] lines = xaml.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

            return new XamlLoader(lines, root, null, null).LoadRoot(document.Root);
        }

        #region Name scopes and templated parents

        internal static void RegisterNameScope(object scopeRoot, Dictionary<string, object> names)
        {
            _nameScopes.AddOrUpdate(scopeRoot, names);
        }

        /// <summary>
        /// Finds an x:Name registered by the load whose root is scopeRoot; null when absent.
        /// </summary>
        internal static object FindNameInScope(object scopeRoot, string name)
        {
            Dictionary<string, object> names;
            object found;

            if (scopeRoot != null && name != null && _nameScopes.TryGetValue(scopeRoot, out names) && names.TryGetValue(name, out found))
            {
                return found;
            }

            return null;
        }

        internal static void SetTemplatedParent(DependencyObject d, DependencyObject templatedParent)
        {
            _templatedParents.AddOrUpdate(d, templatedParent);
        }

        internal static DependencyObject GetTemplatedParent(DependencyObject d)
        {
            DependencyObject parent;

            return d != null && _templatedParents.TryGetValue(d, out parent) ? parent : null;
        }

        #endregion

        #region Types

        /// <summary>
        /// Finds the type named by an XML namespace and a local name; null when there is none.
        /// </summary>
        internal static Type ResolveType(string ns, string name)
        {
            string cacheKey = ns + "|" + name;
            Type type;

            lock (_types)
            {
                if (_types.TryGetValue(cacheKey, out type))
                {
                    return type;
                }
            }

            if (ns == PresentationNs)
            {
                PresentationTypes().TryGetValue(name, out type);
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                type = ClrNamespaceType(ns, name);
            }

            if (type == null)
            {
                type = MappedType(ns, name);
            }

            if (type != null)
            {
                lock (_types)
                {
                    _types[cacheKey] = type;
                }
            }

            return type;
        }

        static Dictionary<string, Type> PresentationTypes()
        {
            if (_presentationTypes == null)
            {
                Dictionary<string, Type> map = new Dictionary<string, Type>();
                // Here the presentation namespace resolves any exported type of the assembly that
                // holds UIElement, as long as it is neither nested nor a generic definition,
                // whatever its CLR namespace; when two such types share a name, the one whose
                // namespace comes first in _preferredNamespaces wins. Silverlight maps that XML
                // namespace only to a fixed set of CLR namespaces.
                IEnumerable<Type> types = typeof(UIElement).Assembly.GetExportedTypes()
                    .Where(t => !t.IsNested && !t.IsGenericTypeDefinition)
                    .OrderBy(t => { int i = Array.IndexOf(_preferredNamespaces, t.Namespace); return i < 0 ? int.MaxValue : i; });

                foreach (Type t in types)
                {
                    if (!map.ContainsKey(t.Name))
                    {
                        map.Add(t.Name, t);
                    }
                }

                _presentationTypes = map;
            }

            return _presentationTypes;
        }

        static Type ClrNamespaceType(string ns, string name)
        {
            string clrNamespace = ns.Substring("clr-namespace:".Length);
            string assemblyName = null;
            int semicolon = clrNamespace.IndexOf(';');

            if (semicolon >= 0)
            {
                string rest = clrNamespace.Substring(semicolon + 1).Trim();
                clrNamespace = clrNamespace.Substring(0, semicolon);

                if (rest.StartsWith("assembly=", StringComparison.Ordinal))
                {
                    assemblyName = rest.Substring("assembly=".Length).Trim();
                }
            }

            string fullName = clrNamespace.Trim() + "." + name;
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();

            if (!string.IsNullOrEmpty(assemblyName))
            {
                Assembly assembly = loaded.FirstOrDefault(a => a.GetName().Name == assemblyName);

                if (assembly == null)
                {
                    try
                    {
                        assembly = Assembly.Load(new AssemblyName(assemblyName));
                    }
                    catch (Exception)
                    {
                    }
                }

                Type type = VisibleType(assembly, fullName);

                if (type != null)
                {
                    return type;
                }
            }

            // The named assembly may be a Silverlight one whose types live in the stand-in.
            foreach (Assembly assembly in loaded)
            {
                Type type = VisibleType(assembly, fullName);

                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        static Type MappedType(string ns, string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                object[] attributes;

                try
                {
                    attributes = assembly.GetCustomAttributes(typeof(XmlnsDefinitionAttribute), false);
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (XmlnsDefinitionAttribute attribute in attributes)
                {
                    if (attribute.XmlNamespace == ns)
                    {
                        Type type = VisibleType(assembly, attribute.ClrNamespace + "." + name);

                        if (type != null)
                        {
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        static Type VisibleType(Assembly assembly, string fullName)
        {
            if (assembly == null)
            {
                return null;
            }

            try
            {
                Type type = assembly.GetType(fullName, false);

                return type != null && type.IsVisible ? type : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A type written as "prefix:Name" or "Name" (default namespace), resolved in the element's
        /// scope; without a scope the name is looked up in every loaded assembly.
        /// </summary>
        internal static Type TypeFromQualifiedName(string qualifiedName, XElement scope)
        {
            qualifiedName = qualifiedName.Trim();
            int colon = qualifiedName.IndexOf(':');
            string prefix = colon >= 0 ? qualifiedName.Substring(0, colon) : null;
            string name = qualifiedName.Substring(colon + 1);

            if (scope == null)
            {
                Type found = PresentationTypes().ContainsKey(name) ? PresentationTypes()[name] : null;

                return found ?? AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetExportedTypes(); } catch (Exception) { return new Type[0]; } })
                    .FirstOrDefault(t => t.FullName == qualifiedName || t.Name == name);
            }

            XNamespace ns = prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);

            if (ns == null)
            {
                throw new XamlParseException(string.Format("The namespace prefix '{0}' is not defined.", prefix));
            }

            Type type = ResolveType(ns.NamespaceName, name);

            if (type == null)
            {
                throw new XamlParseException(string.Format("The type '{0}' was not found in XML namespace '{1}'.", name, ns.NamespaceName));
            }

            return type;
        }

        internal static DependencyProperty FindDependencyProperty(Type owner, string name)
        {
            DependencyProperty dp = null;

            try
            {
                dp = DependencyProperty.FromName(owner, name);
            }
            catch (Exception)
            {
            }

            if (dp == null)
            {
                FieldInfo field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                dp = field != null ? field.GetValue(null) as DependencyProperty : null;
            }

            return dp;
        }

        /// <summary>
        /// Finds a public instance property; a property hidden with "new" gives the most derived.
        /// </summary>
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo best = null;

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.Name == name && property.GetIndexParameters().Length == 0 && (best == null || property.DeclaringType.IsSubclassOf(best.DeclaringType)))
                {
                    best = property;
                }
            }

            return best;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Converts text to a target type: TypeConverter, enum, Type, DependencyProperty, Uri,
        /// PropertyPath, primitives, a static Parse(string), then a one-argument constructor.
        /// </summary>
        internal static object ConvertText(string text, Type type, ICustomAttributeProvider member, XElement scope, Type styleTarget)
        {
            return ConvertText(text, type, member, scope, styleTarget, 0);
        }

        static object ConvertText(string text, Type type, ICustomAttributeProvider member, XElement scope, Type styleTarget, int depth)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }

            Type underlying = Nullable.GetUnderlyingType(type);

            if (underlying != null)
            {
                if (text.Trim().Length == 0)
                {
                    return null;
                }

                type = underlying;
            }

            TypeConverter converter = FindConverter(member, type, typeof(string));

            if (converter != null)
            {
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, text);
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Trim(), true);
            }

            if (type == typeof(Type))
            {
                return TypeFromQualifiedName(text, scope);
            }

            if (type == typeof(DependencyProperty))
            {
                return DependencyPropertyFromText(text, scope, styleTarget);
            }

            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }

            if (type == typeof(PropertyPath))
            {
                PropertyPath path = new PropertyPath(text);

                if (scope != null)
                {
                    path.NamespaceResolver = prefix => { XNamespace ns = prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix); return ns != null ? ns.NamespaceName : null; };
                }

                return path;
            }

            if (type == typeof(CultureInfo))
            {
                return CultureInfo.GetCultureInfo(text.Trim());
            }

            if ((type == typeof(double) || type == typeof(float)) && string.Equals(text.Trim(), "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return type == typeof(double) ? (object)double.NaN : float.NaN;
            }

            if (type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime))
            {
                return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            }

            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);

            if (parse != null && type.IsAssignableFrom(parse.ReturnType))
            {
                return Invoke(() => parse.Invoke(null, new object[] { text }));
            }

            if (type.IsAbstract && type == typeof(Brush))
            {
                type = typeof(SolidColorBrush);
            }

            ConstructorInfo byString = type.GetConstructor(new[] { typeof(string) });

            if (byString != null)
            {
                return Invoke(() => byString.Invoke(new object[] { text }));
            }

            if (depth == 0)
            {
                foreach (ConstructorInfo constructor in type.GetConstructors())
                {
                    ParameterInfo[] parameters = constructor.GetParameters();

                    if (parameters.Length == 1 && !parameters[0].ParameterType.IsAssignableFrom(type))
                    {
                        object argument;

                        try
                        {
                            argument = ConvertText(text, parameters[0].ParameterType, null, scope, styleTarget, depth + 1);
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        return Invoke(() => constructor.Invoke(new[] { argument }));
                    }
                }
            }

            throw new FormatException(string.Format("The text '{0}' cannot be converted to {1}.", text, type));
        }

        /// <summary>
        /// Converts any value to a target type (text goes through ConvertText).
        /// </summary>
        internal static object ChangeType(object value, Type type, CultureInfo culture)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            culture = culture ?? CultureInfo.InvariantCulture;

            if (type == typeof(string))
            {
                IFormattable formattable = value as IFormattable;

                return formattable != null ? formattable.ToString(null, culture) : value.ToString();
            }

            string text = value as string;

            if (text != null)
            {
                return ConvertText(text, type, null, null, null);
            }

            Type target = Nullable.GetUnderlyingType(type) ?? type;

            if (target.IsEnum && value.GetType().IsPrimitive)
            {
                return Enum.ToObject(target, value);
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
            {
                return Convert.ChangeType(value, target, culture);
            }

            TypeConverter converter = FindConverter(null, target, value.GetType());

            if (converter != null)
            {
                return converter.ConvertFrom(null, culture, value);
            }

            throw new InvalidCastException(string.Format("A value of type {0} cannot be converted to {1}.", value.GetType(), type));
        }

        static TypeConverter FindConverter(ICustomAttributeProvider member, Type type, Type from)
        {
            IEnumerable<object> attributes = type.GetCustomAttributes(typeof(TypeConverterAttribute), true);

            if (member != null)
            {
                attributes = member.GetCustomAttributes(typeof(TypeConverterAttribute), true).Concat(attributes);
            }

            foreach (TypeConverterAttribute attribute in attributes)
            {
                Type converterType = Type.GetType(attribute.ConverterTypeName, false);

                if (converterType != null)
                {
                    TypeConverter converter = Activator.CreateInstance(converterType) as TypeConverter;

                    if (converter != null && converter.CanConvertFrom(from))
                    {
                        return converter;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// "Prop" (on the style's target type), "prefix:Type.Prop" or "(prefix:Type.Prop)".
        /// </summary>
        static DependencyProperty DependencyPropertyFromText(string text, XElement scope, Type styleTarget)
        {
            string name = text.Trim().TrimStart('(').TrimEnd(')');
            int dot = name.LastIndexOf('.');
            Type owner = dot > 0 ? TypeFromQualifiedName(name.Substring(0, dot), scope) : styleTarget;

            if (owner == null)
            {
                throw new XamlParseException(string.Format("The property '{0}' needs an owner type.", text));
            }

            DependencyProperty dp = FindDependencyProperty(owner, name.Substring(dot + 1));

            if (dp == null)
            {
                throw new XamlParseException(string.Format("The dependency property '{0}' was not found on {1}.", name.Substring(dot + 1), owner));
            }

            return dp;
        }

        /// <summary>
        /// Runs a reflection call and rethrows what the called code threw.
        /// </summary>
        internal static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        #endregion
    }
}
