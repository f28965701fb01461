// Stand-in for Silverlight's ResourceDictionary, Style, Setter and the markup attributes ContentProperty and XmlnsDefinition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>, IDictionary
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        IDictionary<object, object> Generic
        {
            get { return _items; }
        }

        IDictionary Plain
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public ICollection<object> Keys
        {
            get { return _items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return _items.Values; }
        }

        // A missing key reads as null.
        public object this[object key]
        {
            get
            {
                object value;
                return _items.TryGetValue(key, out value) ? value : null;
            }

            set { _items[key] = value; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _items.ContainsKey(key);
        }

        public void Remove(object key)
        {
            _items.Remove(key);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        bool IDictionary<object, object>.ContainsKey(object key) => _items.ContainsKey(key);
        bool IDictionary<object, object>.Remove(object key) => _items.Remove(key);
        bool IDictionary<object, object>.TryGetValue(object key, out object value) => _items.TryGetValue(key, out value);
        void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item) => Generic.Add(item);
        bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item) => Generic.Contains(item);
        void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) => Generic.CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item) => Generic.Remove(item);
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        IDictionaryEnumerator IDictionary.GetEnumerator() => Plain.GetEnumerator();
        bool IDictionary.IsFixedSize => false;
        ICollection IDictionary.Keys => _items.Keys;
        ICollection IDictionary.Values => _items.Values;
        void ICollection.CopyTo(Array array, int index) => Plain.CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => Plain.SyncRoot;
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Style(Type targetType) : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        /// <summary>
        /// Setters stays open to changes after the style is applied, and a later change does not
        /// reach elements already styled; Silverlight seals a style once it is in use, and adding a
        /// setter then throws.
        /// </summary>
        public SetterBaseCollection Setters { get; private set; }

        // The values the style gives.
        internal void Collect(Dictionary<DependencyProperty, object> values)
        {
            foreach (Setter setter in Setters.OfType<Setter>().Where(s => s.Property != null))
            {
                values[setter.Property] = setter.Value;
            }
        }
    }

    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        public Setter()
        {
        }

        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; set; }

        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace)
        {
            XmlNamespace = xmlNamespace;
            ClrNamespace = clrNamespace;
        }

        public string XmlNamespace { get; private set; }

        public string ClrNamespace { get; private set; }
    }
}
