/*
 * Turns XAML markup sent by a server into a live Silverlight visual tree, and then keeps that tree
 * in step with later incremental edits (append, insert, remove, attribute change) addressed by
 * element ids. LoadDocument parses the markup into an XDocument, records every element carrying a
 * Frame.Id attribute in ElementById, escapes brace values and hands the re-serialized text to
 * XamlReader. Each later edit is parsed against the same namespace declarations and mirrored into
 * the XDocument. VisualNodeByElement then maps the affected XElement to its runtime object, and an
 * UpdateAction adds, inserts, removes or sets the value on that object's list or property.
 * Assemblies and resolved types are held in static caches filled by StartupApplication, which must
 * run before any type lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace BELSATEC.Core
{
	public class ServerContentLoader
	{
		const string DetachedEventPropertyName = "DetachedEvent";
		/// <summary>
		/// Attached property that holds a lazily created DetachedEventWrapper on any
		/// DependencyObject; CleanDescendantIds raises it when the object's element is removed or
		/// the document is replaced.
		/// </summary>
		static readonly DependencyProperty DetachedEventProperty = DependencyProperty.RegisterAttached(DetachedEventPropertyName, typeof(DetachedEventWrapper), typeof(ServerContentLoader), null);
		/// <summary>
		/// Keyed by assembly file name without ".dll", for example "Extra.dll" is stored as
		/// "Extra"; filled by LoadInternalParts and LoadExternalParts.
		/// </summary>
		static Dictionary<string, Assembly> _loadedAssemblies = new Dictionary<string, Assembly>();
		/// <summary>
		/// Caches only successful lookups, so a name that failed to resolve is tried again on every
		/// call.
		/// </summary>
		static Dictionary<XName, Type> _loadedTypes = new Dictionary<XName, Type>();
		/// <summary>
		/// For "clr-namespace:My.Controls;assembly=MyLib" group 1 is "My.Controls" and group 2 is
		/// "MyLib"; the assembly part is optional.
		/// </summary>
		static Regex _NamespacePattern = new Regex("^(?:clr-namespace:([^;]*)(?:;assembly=(.*)?)?)$");
		/// <summary>
		/// Matches values that open with "{" but are not StaticResource, x:Null, Binding or
		/// TemplateBinding, so that text such as "{abc}" can be escaped before XAML parsing.
		/// </summary>
		static Regex _XamlNSExtension = new Regex("^{(?!(?:StaticResource|x:Null|Binding|TemplateBinding))");
		public class DetachedEventWrapper
		{
			/// <summary>
			/// Raises Detached with the given object as sender; nothing happens when no handler is
			/// attached.
			/// </summary>
			internal void TriggerEvent(object sender)
			{
				if (Detached != null)
					Detached(sender, EventArgs.Empty);
			}
			
			public event EventHandler Detached;
		}
		/// <summary>
		/// Bookkeeping for one identified element: its XML node, the runtime object registered for
		/// it, the id of the nearest identified ancestor and the ids of identified descendants
		/// directly below it.
		/// </summary>
		class XAMLElement
		{
			internal XElement Element { get; set; }
			internal DependencyObject Object { get; set; }
			internal string Parent { get; set; }

			List<string> _children;
			/// <summary>
			/// Created on first access; HasChildren reads the field directly so that checking never
			/// allocates a list.
			/// </summary>
			internal List<string> Children { get { return _children ?? (_children = new List<string>()); } }
			internal bool HasChildren { get { return _children != null && _children.Count > 0;  } }
		}
		/// <summary>
		/// Every identified element of the current document and of fragments added later, keyed by
		/// the Frame.Id value.
		/// </summary>
		Dictionary<string, XAMLElement> ElementById = new Dictionary<string, XAMLElement>();
		/// <summary>
		/// Cache from XML element to the runtime object it produced; entries are removed in
		/// CleanElement and cleared on a new document.
		/// </summary>
		Dictionary<XElement, object> VisualNodeByXElement = new Dictionary<XElement, object>();
		/// <summary>
		/// Name of the Frame.Id attribute in the namespace built from this assembly, as produced by
		/// CoreNamespaceDeclaration.
		/// </summary>
		static XName _ElementAttributeIdentifier = ((XNamespace)CoreNamespaceDeclaration) + "Frame.Id";
		static XName _XKeyAttribute = ((XNamespace)"http://schemas.microsoft.com/winfx/2006/xaml") + "Key";

		private ServerContentLoader()
		{
		}
		
		static ServerContentLoader _instance;
		/// <summary>
		/// Lazily created single instance; the private constructor keeps callers on this property.
		/// </summary>
		public static ServerContentLoader Current
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ServerContentLoader();
				}
				
				return _instance;
			}
		}

		static Dictionary<string, string> _namespaces;
		/// <summary>
		/// Seeds the prefix table with the declarations supplied by the application when it is an
		/// ApplicationHandler; otherwise the table starts empty.
		/// </summary>
		static void ExtractApplicationNamespaces()
		{
			_namespaces = new Dictionary<string, string>();
			
			ApplicationHandler appHandler = Application.Current as ApplicationHandler;
			
			if (appHandler != null)
			{
				foreach (KeyValuePair<object, object> kvp in appHandler.NamespaceDeclarations())
				{
					_namespaces.Add(kvp.Key as string, kvp.Value as string);
				}
			}
		}
		/// <summary>
		/// Merges the xmlns declarations of an element into the static prefix table. The table
		/// outlives each document, so a prefix may be declared again only with the same namespace;
		/// a different one throws.
		/// </summary>
		static void ExtractNamespaces(XElement element)
		{
			if (_namespaces == null)
			{
				ExtractApplicationNamespaces();
			}
			
			foreach (XAttribute attribute in element.Attributes().Where(e => e.IsNamespaceDeclaration))
			{
				string ns;
				
				if (_namespaces.TryGetValue(attribute.Name.LocalName, out ns))
				{
					if (ns != attribute.Value)
					{
						throw new InvalidOperationException(string.Format("Namespace prefix collision!\nThe prefix '{0}' cannot be used for the namespace '{1}'. It is already in use for the namespace '{2}'. Please use another prefix.", attribute.Name.LocalName, attribute.Value, ns));
					}
				}
				else
				{
					_namespaces.Add(attribute.Name.LocalName, attribute.Value);
				}
			}
		}
		/// <summary>
		/// Resolves a prefixed name such as "local:Grid" to prefix "local" and local name "Grid".
		/// With no colon the prefix becomes "xmlns", the key under which a default namespace
		/// declaration is stored. An unknown prefix throws.
		/// </summary>
		static XName XNameByPrefixedName(string name)
		{
			if (_namespaces == null)
			{
				ExtractApplicationNamespaces();
			}
			
			int colonPosition = name.LastIndexOf(':');
			string prefix = colonPosition > -1 ? name.Substring(0, colonPosition) : "xmlns";
			string ns;
			
			if (!_namespaces.TryGetValue(prefix, out ns))
			{
				throw new InvalidOperationException(string.Format("Unknown namespace prefix '{0}'!", prefix));
			}
			
			return XName.Get(name.Substring(colonPosition + 1), ns);
		}
		/// <summary>
		/// Returns the current value of the property named by the type's ContentPropertyAttribute,
		/// for example a panel's child collection, or null when the type has none.
		/// </summary>
		static object GetContentPropertyObject(object ownerObject)
		{
			object[] cpAttributes = ownerObject.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true);
			
			if (cpAttributes.Length > 0)
			{
				ContentPropertyAttribute attribute = cpAttributes[0] as ContentPropertyAttribute;
				return ownerObject.GetType().GetProperty(attribute.Name).GetGetMethod().Invoke(ownerObject,null);
			}
			else
			{
				return null;
			}
		}
		static PropertyInfo GetContentPropertyInfo(Type ownerType)
		{
			object[] cpAttributes = ownerType.GetCustomAttributes(typeof(ContentPropertyAttribute), true);
			
			if (cpAttributes.Length > 0)
			{
				ContentPropertyAttribute attribute = cpAttributes[0] as ContentPropertyAttribute;
				return ownerType.GetProperty(attribute.Name);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Property elements are written as Owner.Property, so any dot in the local name marks one.
		/// </summary>
		static bool IsAttributeElement(string name)
		{
			return name.IndexOf('.') != -1;
		}

		// A node of the visual tree
		[DebuggerDisplay("{Element},{ElementAttributeElement},{ElementAttributeName}")]
		struct VisualNode
		{
			object _element;
			public object Element { get { return _element; } set { _element = value; } }
	
			XName _elementAttributeElement;
			public bool IsElementAttribute { get { return _elementAttributeElement != null; } }
			/// <summary>
			/// Splits a property element name at its last dot: "Grid.RowDefinitions" gives owner
			/// "Grid" in the same namespace and property "RowDefinitions".
			/// </summary>
			public XName ElementName { set { int position = value.LocalName.LastIndexOf('.'); _elementAttributeElement = XName.Get(value.LocalName.Substring(0, position), value.NamespaceName); _elementAttributeName = value.LocalName.Substring(position + 1); } }
			public XName ElementAttributeElement { get { return _elementAttributeElement; } }
			string _elementAttributeName;
			public string ElementAttributeName { get { return _elementAttributeName; } }
		}
		/// <summary>
		/// Finds the runtime object for an element without an id from its parent's object. A plain
		/// parent that is neither list nor dictionary is replaced by its content property value. If
		/// that value is itself of the element's type it is the answer; otherwise a list is indexed
		/// by the count of preceding siblings that are not property elements, and a dictionary is
		/// looked up by x:Key.
		/// </summary>
		static object VisualNodeByParentAndElement(VisualNode visualNodeParent, XElement element)
		{
			object parent = GetEffectiveOwner(visualNodeParent);
			
			if (!visualNodeParent.IsElementAttribute && !(parent is IList) && !(parent is IDictionary))
			{
				parent = GetContentPropertyObject(parent);
			}
			
			if (IsDerivedFrom(element.Name, parent.GetType()))
			{
				return parent;
			}
			else
			{
				IList list = parent as IList;
				
				if (list != null)
				{
					// Property element siblings produce no list entry, so they are left out of the
					// index: for Panel.Resources followed by two Buttons, the second Button maps
					// to index 1.
					IEnumerable<XElement> elementsBeforeSelf = element.ElementsBeforeSelf().Where(s => !IsAttributeElement(s.Name.LocalName));
					
					return list[elementsBeforeSelf.Count()];
				}
				else
				{
					IDictionary dictionary = parent as IDictionary;
					
					if (dictionary != null)
					{
						XAttribute keyAttribute = element.Attribute(_XKeyAttribute);
						
						if (keyAttribute != null)
						{
							return dictionary[keyAttribute.Value];
						}
					}
				}
			}
			
			throw new InvalidOperationException(string.Format("The object value '{0}' of '{1}' could not be determined!", GetEffectiveOwner(visualNodeParent), element.Name));
		}
		/// <summary>
		/// For a property element node the owner is the property's current value, such as the
		/// collection in RowDefinitions; otherwise it is the object itself.
		/// </summary>
		static object GetEffectiveOwner(VisualNode parent)
		{
			if (parent.IsElementAttribute)
			{
				return GetPropertyValue(GetPropertyInfo(parent.Element, parent.ElementAttributeElement, parent.ElementAttributeName));
			}
			else
			{
				return parent.Element;
			}
		}
		/// <summary>
		/// When the object is an instance of the named type the property is an ordinary CLR
		/// property; otherwise it is treated as an attached property of that type, so "Grid.Row" on
		/// a Button becomes Grid's Row.
		/// </summary>
		static OwnedPropertyInfo GetPropertyInfo(object ownerObject, XName name, string property)
		{
			Type type = GetTypeOf(name);
			
			if (type.IsAssignableFrom(ownerObject.GetType()))
			{
				return new OwnedPropertyInfo { OwnerObject = ownerObject, Info = type.GetProperty(property) };
			}
			else
			{
				return new OwnedPropertyInfo { OwnerObject = ownerObject, AttachedPropertyType = type, AttachedPropertyName = property };
			}
		}
		/// <summary>
		/// "Width" is looked up as a CLR property and yields NullValue when absent;
		/// "local:Grid.Row" is split at the last dot and resolved through the prefix table as an
		/// attached property.
		/// </summary>
		public static OwnedPropertyInfo GetPropertyInfo(object ownerObject, string property)
		{
			int dotPosition = property.LastIndexOf('.');
			
			if (dotPosition > -1)
			{
				return GetPropertyInfo(ownerObject, XNameByPrefixedName(property.Substring(0, dotPosition)), property.Substring(dotPosition + 1));
			}
			else
			{
				PropertyInfo pInfo = ownerObject.GetType().GetProperty(property);
				
				return pInfo != null ? new OwnedPropertyInfo { OwnerObject = ownerObject, Info = pInfo } : OwnedPropertyInfo.NullValue;
			}
		}
		[DebuggerDisplay("{OwnerObject},{Info},{AttachedPropertyType},{AttachedPropertyName}")]
		public struct OwnedPropertyInfo
		{
			internal static OwnedPropertyInfo NullValue = new OwnedPropertyInfo();
			public static bool IsNull(OwnedPropertyInfo info) { return info.OwnerObject == null; }
			internal object OwnerObject;
			internal PropertyInfo Info;
			internal Type AttachedPropertyType;
			internal string AttachedPropertyName;
		}
		/// <summary>
		/// Attached properties have no PropertyInfo, so their type is taken from the return type of
		/// the static GetX method.
		/// </summary>
		public static Type GetPropertyType(OwnedPropertyInfo info)
		{
			if (info.Info != null)
			{
				return info.Info.PropertyType;
			}
			else
			{
				return info.AttachedPropertyType.GetMethod("Get" + info.AttachedPropertyName, DependencyPropertyFlags).ReturnType;
			}
		}
		/// <summary>
		/// Static public members, including those inherited, where attached accessors and
		/// DependencyProperty fields are found.
		/// </summary>
		const BindingFlags DependencyPropertyFlags = BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static;
		/// <summary>
		/// Attached values are read through the static GetX accessor with the owner as argument; a
		/// missing accessor throws.
		/// </summary>
		public static object GetPropertyValue(OwnedPropertyInfo info)
		{
			if (info.Info != null)
			{
				return info.Info.GetValue(info.OwnerObject, null);
			}
			else
			{
				MethodInfo getter = info.AttachedPropertyType.GetMethod("Get" + info.AttachedPropertyName, DependencyPropertyFlags);
				
				if (getter != null)
				{
					return getter.Invoke(null, new object[] { info.OwnerObject });
				}
				else
				{
					throw new InvalidOperationException(string.Format("The getter function of '{0}' is not a member of {1}.", info.AttachedPropertyName, info.AttachedPropertyType));
				}
			}
		}
		/// <summary>
		/// Finds the dependency property by the naming convention of a static field, for example
		/// Width is found as WidthProperty; returns null when no such field exists.
		/// </summary>
		public static DependencyProperty GetDependencyProperty(OwnedPropertyInfo info)
		{
			Type type;
			string propertyName;
			
			if (info.Info != null)
			{
				type = info.OwnerObject.GetType();
				propertyName = info.Info.Name;
			}
			else
			{
				type = info.AttachedPropertyType;
				propertyName = info.AttachedPropertyName;
			}
			
			FieldInfo fieldInfo = type.GetField(propertyName + "Property", DependencyPropertyFlags);
			
			if (fieldInfo != null)
			{
				return fieldInfo.GetValue(null) as DependencyProperty;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Returns the value of the property's DefaultValueAttribute, or null when there is none.
		/// </summary>
		public static object GetPropertyDefaultValue(OwnedPropertyInfo info)
		{
			if (info.Info != null)
			{
				object[] matches = info.Info.GetCustomAttributes(typeof(DefaultValueAttribute), true);
				
				if (matches.Length > 0)
				{
					return (matches[0] as DefaultValueAttribute).Value;
				}
			}
			else
			{
				throw new NotImplementedException();
			}
			
			return null;
		}
		/// <summary>
		/// Binds to the described property with the owner object as Source. An attached property
		/// needs the parenthesized, owner-qualified path form, so the binding is built from XAML
		/// with the type's namespace and short assembly name.
		/// </summary>
		public static System.Windows.Data.Binding CreateBindingFrom(OwnedPropertyInfo info)
		{
			Binding binding;
			
			if (info.Info != null)
			{
				binding = new Binding(info.Info.Name);
			}
			else
			{
				string xaml = string.Format("<Binding xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:ns='clr-namespace:{0};assembly={1}' Path='(ns:{2}.{3})' />",
					info.AttachedPropertyType.Namespace,
					info.AttachedPropertyType.Assembly.FullName.Split(',')[0],
					info.AttachedPropertyType.Name,
					info.AttachedPropertyName);
			
				binding = XamlReader.Load(xaml) as Binding;
			}
			
			binding.Source = info.OwnerObject;
			
			return binding;
		}
		private static string CoreNamespaceDeclaration
		{
			get
			{
				if (_coreNamespaceDeclaration == null)
				{
					Type loaderType = typeof(ServerContentLoader);
					string moduleFilename = loaderType.Module.ToString();

					// Module.ToString gives the file name, and the last four characters are cut
					// off. For example "BELSATEC.Core.dll" becomes "BELSATEC.Core".
					_coreNamespaceDeclaration = string.Format("clr-namespace:{0};assembly={1}", loaderType.Namespace, moduleFilename.Substring(0, moduleFilename.Length - 4));
				}
				
				return _coreNamespaceDeclaration;
			}
		}
		static string _coreNamespaceDeclaration;
		/// <summary>
		/// Resolves an XML element to its runtime object, walking up through parents as needed.
		/// Cached objects are returned at once. Property elements are not cached because their node
		/// carries a property name besides the object. Identified elements take the object
		/// registered for their id, and the rest are located from their parent.
		/// </summary>
		VisualNode VisualNodeByElement(XElement element)
		{
			object visualObject = null;
			
			if (VisualNodeByXElement.TryGetValue(element, out visualObject))
			{
				return new VisualNode { Element = visualObject };
			}
			
			if (IsAttributeElement(element.Name.LocalName))
			{
				return new VisualNode { Element = GetEffectiveOwner(VisualNodeByElement(element.Parent)), ElementName = element.Name };
			}
			
			VisualNode node;
			XAttribute idAttribute = element.Attribute(_ElementAttributeIdentifier);
			
			if (idAttribute != null)
			{
				node = new VisualNode { Element = GetVisualObjectById(idAttribute.Value) };
			}
			else
			{
				node = new VisualNode { Element = VisualNodeByParentAndElement(VisualNodeByElement(element.Parent), element) };
			}
			
			VisualNodeByXElement.Add(element, node.Element);
			
			return node;
		}
		/// <summary>
		/// Returns the wrapper stored on the object, attaching a new one the first time so that
		/// handlers survive until the element is removed.
		/// </summary>
		public DetachedEventWrapper DetachedEventForElement(DependencyObject d)
		{
			DetachedEventWrapper wrapper = d.GetValue(DetachedEventProperty) as DetachedEventWrapper;
			
			if (wrapper == null)
			{
				d.SetValue(DetachedEventProperty, wrapper = new DetachedEventWrapper());
			}
			
			return wrapper;
		}
		/// <summary>
		/// Replaces the whole page. When a document is already loaded, its objects are detached,
		/// Detached events fire and every per-document cache is emptied before parsing. The new
		/// markup is then parsed, its ids recorded and braces escaped, and the rewritten text goes
		/// to LoadPage.
		/// </summary>
		internal void LoadDocument(string document)
		{
			if (_document != null)
			{
				XAMLElement page = GetXAMLElement(Frame.Current);
				
				CleanElement(page.Element);
				CleanDescendantIds(Frame.GetId(Frame.Current), page);
				
				Frame.Current.Detach();
				
				FrameHandler frameHandler = Application.Current as FrameHandler;
				
				if (frameHandler != null)
				{
					frameHandler.Detach();
				}
				
				_document = null;
				ElementById.Clear();
				VisualNodeByXElement.Clear();
				_incrementalRootFragmentPattern = null;
				_incrementalRootNode = null;
			}
			
			XmlReaderSettings settings = new XmlReaderSettings
			{
				ConformanceLevel = ConformanceLevel.Fragment,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true
			};
			
			// The name table is kept and shared with LoadFragment so that names from fragments are
			// interned in the same table as the document's.
			if (_XAMLNameTable == null)
			{
				_XAMLNameTable = new NameTable();
			}
			
			settings.NameTable = _XAMLNameTable;
			
			using (XmlReader reader = XmlReader.Create(new StringReader(document), settings))
			{
				_document = XDocument.Load(reader);
				
				ExtractNamespaces(_document.Root);
				ExtractElementIdentifiers(null, null, _document.Root);
				EscapeOpenCurlyBrackets(_document.Root);

				// The XML is written back because ExtractElementIdentifiers and
				// EscapeOpenCurlyBrackets changed it; XamlReader must see the edited markup.
				StringBuilder documentBuilder = new StringBuilder(document.Length);
				
				using (XmlWriter writer = XmlWriter.Create(documentBuilder))
				{
					_document.WriteTo(writer);
				}
				
				LoadPage(documentBuilder.ToString());
			}
		}
		NameTable _XAMLNameTable;
		/// <summary>
		/// The root must be a Frame; XAML parse errors are rethrown with the markup that failed
		/// attached.
		/// </summary>
		static void LoadPage(string content)
		{
			try
			{
				Frame page = XamlReader.Load(content) as Frame;
				
				if (page == null)
				{
					throw new InvalidOperationException(string.Format("The root element of the application must be of type '{0}'!", typeof(Frame)));
				}
				
				FrameHandler frameHandler = Application.Current as FrameHandler;
				
				if (frameHandler != null)
				{
					frameHandler.Attach(page);
				}
			}
			catch (XamlParseException e)
			{
				throw new IncrementalMarkupParser.Exception(e, content);
			}
		}
		XDocument _document;
		string _incrementalRootFragmentPattern;
		/// <summary>
		/// Format string that wraps a fragment in an IncrementalFragment element carrying all root
		/// namespace declarations, so prefixes inside the fragment resolve. The doubled braces
		/// leave a literal {0} for the fragment text.
		/// </summary>
		string IncrementalRootFragmentPattern
		{
			get
			{
				if (_incrementalRootFragmentPattern == null)
				{
					StringBuilder declarations = new StringBuilder();
					
					foreach (XAttribute attribute in _document.Root.Attributes().Where(e => e.IsNamespaceDeclaration))
					{
						declarations.Append(' ');
						declarations.Append(attribute);
					}
					
					_incrementalRootFragmentPattern = string.Format("<{0}:IncrementalFragment{1}>{{0}}</{0}:IncrementalFragment>", _document.Root.GetPrefixOfNamespace(CoreNamespaceDeclaration), declarations);
				}
				
				return _incrementalRootFragmentPattern;
			}
		}
		XElement _incrementalRootNode;
		/// <summary>
		/// Reusable wrapper element named after IncrementalMarkupParser in the core namespace, with
		/// copies of the root's namespace declarations; it is emptied after each use.
		/// </summary>
		XElement IncrementalRootNode
		{
			get
			{
				if (_incrementalRootNode == null)
				{
					_incrementalRootNode = new XElement(XName.Get(typeof(IncrementalMarkupParser).Name, CoreNamespaceDeclaration));
					
					foreach (XAttribute attribute in _document.Root.Attributes().Where(e => e.IsNamespaceDeclaration))
					{
						_incrementalRootNode.SetAttributeValue(attribute.Name, attribute.Value);
					}
				}
				
				return _incrementalRootNode;
			}
		}
		/// <summary>
		/// Builds each new node into a runtime object and appends it to the parent's object. Each
		/// node is placed alone in the wrapper, serialized, parsed by IncrementalMarkupParser and
		/// its Content appended. A property element is handled by recursing into its children with
		/// itself as parent, so those children go into that property.
		/// </summary>
		void AppendContent(XElement parent, IEnumerable<XNode> nodes)
		{
			foreach (XNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					XElement element = node as XElement;
					
					if (IsAttributeElement(element.Name.LocalName))
					{
						AppendContent(element, element.Nodes());
						
						break;
					}
				}
				
				IncrementalRootNode.Add(node);
				
				StringBuilder builder = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.OmitXmlDeclaration = true;
				settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
				settings.ConformanceLevel = ConformanceLevel.Auto;
				
				using (XmlWriter writer = XmlWriter.Create(builder, settings))
				{
					IncrementalRootNode.WriteTo(writer);
					// Removing the descendants leaves the shared wrapper empty with its
					// declarations intact for the next node.
					IncrementalRootNode.Descendants().Remove();
				}
				
				UpdateObject(VisualNodeByElement(parent), new AppendAction(IncrementalMarkupParser.Parse(builder.ToString()).Content));
			}
		}
		/// <summary>
		/// Parses a fragment inside the namespace wrapper, records its ids under the given parent
		/// and detaches each top-level element before yielding it. The result is lazy, so nothing
		/// happens until it is enumerated, and the reader stays open until enumeration ends.
		/// </summary>
		IEnumerable<XElement> LoadFragment(string parent, XAMLElement xParent, string fragment)
		{
			XmlReaderSettings settings = new XmlReaderSettings
			{
				ConformanceLevel = ConformanceLevel.Fragment,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				NameTable = _XAMLNameTable
			};
			
			using (XmlReader reader = XmlReader.Create(new StringReader(string.Format(IncrementalRootFragmentPattern, fragment)), settings))
			{
				XDocument xDocument = XDocument.Load(reader);
				
				foreach (XElement element in xDocument.Root.Elements().ToArray())
				{
					ExtractElementIdentifiers(parent, xParent, element);
					EscapeOpenCurlyBrackets(element);
					element.Remove();
					
					yield return element;
				}
			}
		}
		/// <summary>
		/// Adds the fragment both to the XML tree and to the runtime tree; the XML add comes first
		/// so that VisualNodeByElement can walk up from the new element.
		/// </summary>
		internal void AppendContent(string id, string content)
		{
			XAMLElement xParent = ElementById[id];
			
			foreach (XElement element in LoadFragment(id, xParent, content))
			{
				xParent.Element.Add(element);
				AppendContent(xParent.Element, new List<XNode> { element });
			}
		}
		/// <summary>
		/// Like AppendContent, but the object is inserted into the parent's list at the position of
		/// the node among its siblings that are not property elements. With two such siblings
		/// before it, the insert index is 2.
		/// </summary>
		void InsertContent(XElement nextSibling, List<XNode> nodes)
		{
			foreach (XNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					XElement element = node as XElement;
					
					if (IsAttributeElement(element.Name.LocalName))
					{
						AppendContent(element, element.Nodes());
						
						break;
					}
				}
				
				IncrementalRootNode.Add(node);
				
				StringBuilder builder = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.OmitXmlDeclaration = true;
				settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
				settings.ConformanceLevel = ConformanceLevel.Auto;
				
				using (XmlWriter writer = XmlWriter.Create(builder, settings))
				{
					IncrementalRootNode.WriteTo(writer);
					IncrementalRootNode.Descendants().Remove();
				}
				
				IEnumerable<XElement> elementsBeforeSelf = node.ElementsBeforeSelf().Where(s => !IsAttributeElement(s.Name.LocalName));
				
				UpdateObject(VisualNodeByElement(nextSibling.Parent), new InsertAction(IncrementalMarkupParser.Parse(builder.ToString()).Content, elementsBeforeSelf.Count()));
			}
		}
		/// <summary>
		/// Inserts before the element with the given id; new ids are recorded under that element's
		/// parent, since they become its siblings.
		/// </summary>
		internal void InsertContent(string id, string content)
		{
			XAMLElement xElement = ElementById[id];
			XAMLElement xParent = ElementById[xElement.Parent];
			
			foreach (XElement element in LoadFragment(xElement.Parent, xParent, content))
			{
				xElement.Element.AddBeforeSelf(element);
				InsertContent(xElement.Element, new List<XNode> { element });
			}
		}
		/// <summary>
		/// Removes the runtime objects of the given elements from their parents; a property element
		/// is not itself an object, so its children are removed instead.
		/// </summary>
		void RemoveElement(IEnumerable<XElement> elements)
		{
			foreach (XElement element in elements)
			{
				if (IsAttributeElement(element.Name.LocalName))
				{
					RemoveElement(element.Elements());
				}
				else
				{
					UpdateObject(VisualNodeByElement(element.Parent), new RemoveAction(GetEffectiveOwner(VisualNodeByElement(element))));
				}
			}
		}
		/// <summary>
		/// Removes an identified element in a set order. Objects are detached and the cache entries
		/// dropped first, Detached events fire and ids are released, and then the runtime object is
		/// removed. The XElement is removed last because VisualNodeByElement still walks its
		/// Parent. For a property element the owner is null, so RemoveAction clears the whole
		/// property.
		/// </summary>
		internal void RemoveElement(string id)
		{
			XAMLElement xElement = ElementById[id];
			VisualNode parent;
			object effectiveOwner;
			
			if (IsAttributeElement(xElement.Element.Name.LocalName))
			{
				parent = VisualNodeByElement(xElement.Element);
				effectiveOwner = null;
			}
			else
			{
				parent = VisualNodeByElement(xElement.Element.Parent);
				effectiveOwner = GetEffectiveOwner(VisualNodeByElement(xElement.Element));
			}
			
			CleanElement(xElement.Element);
			CleanDescendantIds(id, xElement);
			ElementById[xElement.Parent].Children.Remove(id);
			
			UpdateObject(parent, new RemoveAction(effectiveOwner));
			
			xElement.Element.Remove();
		}
		/// <summary>
		/// Depth first, so children are detached before their parent; only object elements whose
		/// type implements IDetachable are detached, and every visited element leaves the cache.
		/// </summary>
		void CleanElement(XElement element)
		{
			foreach (XElement childElement in element.Elements())
			{
				CleanElement(childElement);
			}
			if (!IsAttributeElement(element.Name.LocalName) && IsDerivedFrom(element.Name, typeof(IDetachable)))
			{
				(VisualNodeByElement(element).Element as IDetachable).Detach();
			}
			VisualNodeByXElement.Remove(element);
		}
		/// <summary>
		/// Post-order over the id tree: descendants raise their Detached events and leave
		/// ElementById before the element itself.
		/// </summary>
		void CleanDescendantIds(string id, XAMLElement element)
		{
			if (element.HasChildren)
			{
				foreach (string child in element.Children.ToList())
				{
					CleanDescendantIds(child, ElementById[child]);
				}
			}
			DependencyObject dependencyObject = element.Object;
			if (dependencyObject != null)
			{
				object detachingEventWrapper = dependencyObject.GetValue(DetachedEventProperty);
				
				if (detachingEventWrapper != null)
				{
					(detachingEventWrapper as DetachedEventWrapper).TriggerEvent(dependencyObject);
				}
			}
			ElementById.Remove(id);
		}
		/// <summary>
		/// Walks the XML and registers each element with a Frame.Id, linking it to the nearest
		/// identified ancestor. Elements without an id pass that ancestor on to their children
		/// unchanged. A duplicate id throws from Dictionary.Add.
		/// </summary>
		void ExtractElementIdentifiers(string parent, XAMLElement xParent, XElement x)
		{
			string eid = parent;
			XAMLElement xe = xParent;
			XAttribute idAttribute = x.Attribute(_ElementAttributeIdentifier);
			
			if (idAttribute != null)
			{
				eid = idAttribute.Value;
				xe = new XAMLElement { Element = x, Parent = parent };
				if (xParent != null)
				{
					xParent.Children.Add(eid);
				}
				ElementById.Add(eid, xe);
				
				// The attribute stays only on elements whose type derives from DependencyObject;
				// property elements and other types are registered here but the attribute is
				// stripped from the markup given to XamlReader.
				if (IsAttributeElement(x.Name.LocalName) || !IsDerivedFrom(x.Name, typeof(DependencyObject)))
				{
					idAttribute.Remove();
				}
			}
			
			foreach (XElement childElement in x.Elements())
			{
				ExtractElementIdentifiers(eid, xe, childElement);
			}
		}
		/// <summary>
		/// Prefixes matching attribute values with "{}", the XAML escape for literal text, so
		/// "{abc}" is read as the string "{abc}" and not as a markup extension.
		/// </summary>
		void EscapeOpenCurlyBrackets(XElement x)
		{
			foreach (XAttribute attribute in x.DescendantsAndSelf().SelectMany(e => e.Attributes(), (e,a) => new { e, attribute=a}).Where(pair => _XamlNSExtension.IsMatch(pair.attribute.Value)).Select(pair => pair.attribute))
			{
				attribute.Value = string.Format("{{}}{0}", attribute.Value);
			}
		}
		/// <summary>
		/// False when the name resolves to no type, as well as when it resolves to an unrelated
		/// one.
		/// </summary>
		static bool IsDerivedFrom(XName name, Type type)
		{
			Type currentType = GetTypeOf(name);
			
			if (currentType != null)
			{
				return type.IsAssignableFrom(currentType);
			}
			
			return false;
		}
		/// <summary>
		/// Stores the runtime object for an id recorded by ExtractElementIdentifiers; errors are
		/// reported through the application's ErrorHandler.
		/// </summary>
		internal void RegisterIdentifiedObject(string id, DependencyObject d)
		{
			try
			{
				ElementById[id].Object = d;
			}
			catch (ArgumentException ae)
			{
				(Application.Current as ErrorHandler).ShowGenericError("Element Attribute Identifier", string.Format("{0}({1})", ElementById[id].Object, id), Server.Current.BuildExceptionMessageList(ae), null);
			}
		}
		/// <summary>
		/// Null both for unknown ids and for ids whose object has not been registered.
		/// </summary>
		public DependencyObject GetVisualObjectById(string id)
		{
			XAMLElement element = null;
			ElementById.TryGetValue(id, out element);
			return element != null ? element.Object : null;
		}
		XAMLElement GetXAMLElement(DependencyObject d)
		{
			string id = Frame.GetId(d);
			
			if (string.IsNullOrEmpty(id))
			{
				throw new InvalidOperationException(string.Format("Unidentified element ({0})!", d));
			}
			
			return ElementById[id];
		}
		/// <summary>
		/// The presentation namespace is searched among the exported types of the assembly holding
		/// UIElement, by simple name. Any other namespace is searched in the loaded assemblies
		/// whose XmlnsDefinitionAttribute maps it, and no match throws.
		/// </summary>
		static System.Type GetNamespaceMappedType(string ns, string name)
		{
			if (ns == "http://schemas.microsoft.com/winfx/2006/xaml/presentation")
			{
				return typeof(System.Windows.UIElement).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name);
			}
			else
			{
				var classes = from a in _loadedAssemblies
											from ad in a.Value.GetCustomAttributes(typeof(System.Windows.Markup.XmlnsDefinitionAttribute), false)
											where (ad as System.Windows.Markup.XmlnsDefinitionAttribute).XmlNamespace == ns
											from t in a.Value.GetExportedTypes()
											where t.Name == name
											select t;
				Type type = classes.FirstOrDefault();
				
				if (type == null)
				{
					throw new InvalidOperationException(string.Format("The assembly containaing the type '{0}:{1}' has not been found!", ns, name));
				}
				
				return type;
			}
		}
		static Assembly GetAssembly(string assemblyName)
		{
			Assembly assembly;
			
			if (!_loadedAssemblies.TryGetValue(assemblyName, out assembly))
			{
				throw new InvalidOperationException(string.Format("The assembly '{0}' has not been found!", assemblyName));
			}
			
			return assembly;
		}
		/// <summary>
		/// Loads every assembly listed in the deployment from the application package and stores it
		/// under its file name without the ".dll" extension.
		/// </summary>
		static void LoadInternalParts()
		{
			foreach (AssemblyPart part in Deployment.Current.Parts)
			{
				string assemblyName = part.Source.Substring(0, part.Source.Length - 4);
				Assembly assembly = new AssemblyPart().Load(Application.GetResourceStream(new Uri(part.Source, UriKind.Relative)).Stream);
				
				_loadedAssemblies.Add(assemblyName, assembly);
			}
		}
		/// <summary>
		/// Downloads external assemblies in parallel and runs postAction once after the last
		/// response arrives. Failed or cancelled responses still count down, so postAction runs
		/// even when some parts fail to load. With no parts, postAction runs immediately.
		/// </summary>
		static void LoadExternalParts(Action postAction)
		{
			int pendingExternalPartsCount = Deployment.Current.ExternalParts.Count;
			
			if (pendingExternalPartsCount == 0)
			{
				postAction();
				
				return;
			}
			
			foreach (ExternalPart part in Deployment.Current.ExternalParts)
			{
				HTTPRequest request = new HTTPRequest(part.Source);
				
				request.HTTPResponse += (s, e) =>
				{
					if (!e.RequestCanceled && e.Status == 200)
					{
						// The request URI without its last four characters, the ".dll" extension,
						// becomes the assembly key, matching LoadInternalParts.
						string assemblyName = e.HTTPRequest.URI.OriginalString.Substring(0, e.HTTPRequest.URI.OriginalString.Length - 4);
						Assembly assembly = new AssemblyPart().Load(Application.GetResourceStream(new StreamResourceInfo(e.BodyStream, null), new Uri(assemblyName + ".dll", UriKind.Relative)).Stream);
						
						_loadedAssemblies.Add(assemblyName, assembly);
					}
					
					if (--pendingExternalPartsCount == 0)
					{
						postAction();
					}
				};
				
				request.Get();
			}
		}
		/// <summary>
		/// Assemblies must be loaded before any XAML is processed, since GetTypeOf and
		/// GetNamespaceMappedType search only these caches.
		/// </summary>
		internal static void StartupApplication(Action postAction)
		{
			LoadInternalParts();
			LoadExternalParts(postAction);
		}
		/// <summary>
		/// Resolves an XML element name to a CLR type. A clr-namespace URI is tried first against
		/// the loaded runtime, then against the named assembly from the cache; any other URI goes
		/// through the XmlnsDefinition mapping.
		/// </summary>
		static Type GetTypeOf(XName name)
		{
			Type type;
			
			if (!_loadedTypes.TryGetValue(name, out type))
			{
				Match match = _NamespacePattern.Match(name.NamespaceName);
				
				if (match.Success)
				{
					string clrNamespace = match.Groups[1].Value;
					
					type = Type.GetType(string.Format("{0}.{1}", clrNamespace, name.LocalName));
					
					if (type == null)
					{
						string assemblyName = match.Groups[2].Value;
						
						if (!string.IsNullOrEmpty(assemblyName))
						{
							Assembly assembly = GetAssembly(assemblyName);
							
							if (assembly != null)
							{
								type = Type.GetType(string.Format("{0}.{1}, {2}", clrNamespace, name.LocalName, assembly.FullName));
							}
						}
					}
				}
				else
				{
					type = GetNamespaceMappedType(name.NamespaceName, name.LocalName);
				}
				
				if (type != null)
				{
					_loadedTypes.Add(name, type);
				}
			}
			
			return type;
		}
		const string _NullValue = "{x:Null}";
		const string _StaticResourcePrefix = "{StaticResource ";
		/// <summary>
		/// Captures the key of "{StaticResource Key}", allowing spaces around it; used by
		/// ChangeType.
		/// </summary>
		static Regex _StaticResourcePattern = new Regex(@"{StaticResource\s+([^\s}]+)\s*}");
		/// <summary>
		/// Chooses where an update lands: an object node goes to its content property, or to the
		/// object itself as a list when it has none. A property element node goes to the named
		/// property.
		/// </summary>
		static void UpdateObject(VisualNode parent, UpdateAction action)
		{
			if (!parent.IsElementAttribute)
			{
				PropertyInfo contentProperty = GetContentPropertyInfo(parent.Element.GetType());
				
				if (contentProperty != null)
				{
					UpdateObject(new OwnedPropertyInfo { OwnerObject = parent.Element, Info = contentProperty }, action);
				}
				else
				{
					action.UpdateList(parent.Element as IList);
				}
			}
			else
			{
				UpdateObject(GetPropertyInfo(parent.Element, parent.ElementAttributeElement, parent.ElementAttributeName), action);
			}
		}
		/// <summary>
		/// List-capable actions act on the property's current value when it is an IList, for
		/// example adding to a Children collection; otherwise the property value is replaced.
		/// </summary>
		static void UpdateObject(OwnedPropertyInfo info, UpdateAction action)
		{
			if (action.CanOwnerBeList)
			{
				IList ownerList = null;
				
				if (info.Info != null)
				{
					ownerList = info.Info.GetValue(info.OwnerObject, null) as IList;
				}
				else
				{
					ownerList = info.AttachedPropertyType.GetMethod("Get" + info.AttachedPropertyName, DependencyPropertyFlags).Invoke(null, new object[] { info.OwnerObject }) as IList;
				}
				
				if (ownerList != null)
				{
					action.UpdateList(ownerList);
				}
				else
				{
					action.UpdateValue(info);
				}
			}
			else
			{
				action.UpdateValue(info);
			}
		}
		static void UpdateObject(object ownerObject, string name, UpdateAction action)
		{
			UpdateObject(GetPropertyInfo(ownerObject, name), action);
		}
		interface UpdateAction
		{
			bool CanOwnerBeList { get; }
			void UpdateList(IList ownerList);
			void UpdateValue(OwnedPropertyInfo info);
		}
		/// <summary>
		/// Sets a property from markup text; CanOwnerBeList is false so it always replaces the
		/// value rather than touching a collection.
		/// </summary>
		class UpdateAttributeAction : UpdateAction
		{
			object _value;
			public UpdateAttributeAction(object value)
			{
				_value = value;
			}
			#region Implementation of UpdateAction
			public bool CanOwnerBeList
			{
				get { return false; }
			}
			public void UpdateList(IList ownerList)
			{
				throw new NotImplementedException();
			}
			public void UpdateValue(OwnedPropertyInfo info)
			{
				// The text is converted to the property's type first; null stays null and leads to
				// a reset in SetInternalPropertyValue.
				SetInternalPropertyValue(info, _value != null ? ChangeType(_value, GetPropertyType(info)) : null);
			}
			#endregion
		}
		/// <summary>
		/// A null value resets the property. Owners implementing INotifyPropertyChanged get the
		/// DefaultValueAttribute value. A DependencyObject with a matching dependency property is
		/// cleared with ClearValue. Anything else receives null through the setter.
		/// </summary>
		static void SetInternalPropertyValue(OwnedPropertyInfo info, object value)
		{
			if (value == null)
			{
				INotifyPropertyChanged propertyChanger = info.OwnerObject as INotifyPropertyChanged;
				
				if (propertyChanger != null)
				{
					value = GetPropertyDefaultValue(info);
				}
				else
				{
					DependencyObject dependencyObject = info.OwnerObject as DependencyObject;
					
					if (dependencyObject != null)
					{
						DependencyProperty dp = GetDependencyProperty(info);
						
						if (dp != null)
						{
							dependencyObject.ClearValue(dp);
							
							return;
						}
					}
				}
			}
			
			if (info.Info != null)
			{
				info.Info.SetValue(info.OwnerObject, value, null);
			}
			else
			{
				MethodInfo setter = info.AttachedPropertyType.GetMethod("Set" + info.AttachedPropertyName, DependencyPropertyFlags);
				
				if (setter != null)
				{
					setter.Invoke(null, new object[] { info.OwnerObject, value });
				}
				else
				{
					throw new InvalidOperationException(string.Format("The setter function of '{0}' is not a member of {1}.", info.AttachedPropertyName, info.AttachedPropertyType));
				}
			}
		}
		/// <summary>
		/// Public entry that applies the same conversion and reset rules as an attribute update.
		/// </summary>
		public static void SetPropertyValue(OwnedPropertyInfo info, object value)
		{ 
			UpdateObject(info, new UpdateAttributeAction(value));
		}
		/// <summary>
		/// Resolves the element's effective owner, then the property by name, which may be an
		/// attached one such as "local:Grid.Row".
		/// </summary>
		internal void UpdateAttribute(string id, string name, string value)
		{
			UpdateObject(GetEffectiveOwner(VisualNodeByElement(ElementById[id].Element)), name, new UpdateAttributeAction(value));
		}
		class AppendAction : UpdateAction
		{
			object _element;
			public AppendAction(object element)
			{
				_element = element;
			}
			#region Implementation of UpdateAction
			public bool CanOwnerBeList
			{
				get { return true; }
			}
			/// <summary>
			/// Adds at the end of a collection property.
			/// </summary>
			public void UpdateList(IList ownerList)
			{
				ownerList.Add(_element);
			}
			/// <summary>
			/// When the property is not a list, the new object replaces its value.
			/// </summary>
			public void UpdateValue(OwnedPropertyInfo info)
			{
				SetInternalPropertyValue(info, _element);
			}
			#endregion
		}
		class InsertAction : UpdateAction
		{
			object _element;
			int _index;
			
			public InsertAction(object element, int index)
			{
				_element = element;
				_index = index;
			}
			#region Implementation of UpdateAction
			public bool CanOwnerBeList
			{
				get { return true; }
			}
			/// <summary>
			/// The index is the count of preceding siblings that are not property elements,
			/// computed in InsertContent.
			/// </summary>
			public void UpdateList(IList ownerList)
			{
				ownerList.Insert(_index, _element);
			}
			public void UpdateValue(OwnedPropertyInfo info)
			{
				SetInternalPropertyValue(info, _element);
			}
			#endregion
		}
		class RemoveAction : UpdateAction
		{
			object _element;
			public RemoveAction(object element)
			{
				_element = element;
			}
			#region Implementation of the UpdateAction
			public bool CanOwnerBeList
			{
				get { return true; }
			}
			/// <summary>
			/// With an object the single item is removed. With null the list is emptied by removing
			/// the first item Count times, so a list of three removes three times.
			/// </summary>
			public void UpdateList(IList ownerList)
			{
				if (_element != null)
				{
					ownerList.Remove(_element);
				}
				else
				{
					for (int i = ownerList.Count; i > 0; --i)
					{
						ownerList.RemoveAt(0);
					}
				}
			}
			/// <summary>
			/// Non-list properties are reset by setting null, which follows
			/// SetInternalPropertyValue's reset rules.
			/// </summary>
			public void UpdateValue(OwnedPropertyInfo info)
			{
				SetInternalPropertyValue(info, null);
			}
			#endregion
		}
		/// <summary>
		/// Converts a value, usually markup text, to the target type. Order: null or "{x:Null}",
		/// then StaticResource lookup, then Nullable unwrap, then assignable values as they are.
		/// After that come case-insensitive enum names, the type's TypeConverters, GridLength and
		/// Brush, and finally Convert.ChangeType; null is returned when all of these fail.
		/// </summary>
		static object ChangeType(object value, Type targetType)
		{
			if (value == null)
			{
				return ConvertToNull(targetType);
			}
			
			string str = value as string;
			
			if (str != null)
			{
				if (str == _NullValue)
				{
					return ConvertToNull(targetType);
				}
				else if (str.StartsWith(_StaticResourcePrefix))
				{
					Match match = _StaticResourcePattern.Match(value.ToString());
					
					if (match.Success)
					{
						string resourceName = match.Groups[1].Value;
						
						// A missing resource key leaves the original text in place for the later
						// conversion steps.
						if (Application.Current.Resources.Contains(resourceName))
						{
							value = Application.Current.Resources[resourceName];
						}
					}
				}
			}
			// Nullable<int> is converted as int, so "5" can become a value for an int? property.
			if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				targetType = targetType.GetGenericArguments()[0];
			}
			if (targetType.IsAssignableFrom(value.GetType()))
			{
				return value;
			}
			
			if (value is string && targetType.BaseType == typeof(Enum))
			{
				return Enum.Parse(targetType, value as string, true);
			}
			
			object[] converterAttributes = targetType.GetCustomAttributes(typeof(TypeConverterAttribute), true);
			
			foreach (TypeConverterAttribute attribute in converterAttributes)
			{
				TypeConverter converter = Activator.CreateInstance(Type.GetType(attribute.ConverterTypeName)) as TypeConverter;
				
				if (converter.CanConvertFrom(value.GetType()))
				{
					return converter.ConvertFrom(value);
				}
			}
			
			// "Auto" is replaced by GridLength.Auto before the general conversion; "100" gives 100
			// pixels, "*" gives 1 star and "2.5*" gives 2.5 stars.
			if (targetType == typeof(GridLength))
			{
				string strValue = value as string;
				
				if (strValue == "Auto")
				{
					value = GridLength.Auto;
				}
				else
				{
					int index = strValue.IndexOf('*');
					
					switch (index)
					{
					case -1: return new GridLength(Convert.ToDouble(value));
					case 0: return new GridLength(1d, GridUnitType.Star);
					default: return new GridLength(Convert.ToDouble(strValue.Substring(0, index)), GridUnitType.Star);
					}
				}
			}
			else if (targetType == typeof(Brush))
			{
				// A brush is built by parsing a SolidColorBrush whose content is the value text,
				// for example "Red" or a hex color.
				XElement brushElement = new XElement(XName.Get("SolidColorBrush", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"), value.ToString());
				
				return XamlReader.Load(brushElement.ToString(SaveOptions.DisableFormatting));
			}
			
			try
			{
				return Convert.ChangeType(value, targetType, null);
			}
			catch (Exception)
			{
			}
			
			return null;
		}
		static object ConvertToNull(Type targetType)
		{
			if (targetType == typeof(double))
			{
				return double.NaN;
			}
			else if (targetType == typeof(FontFamily))
			{
				return new FontFamily(string.Empty);
			}
			
			return null;
		}
	}
}
