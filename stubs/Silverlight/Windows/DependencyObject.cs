// Stand-in for Silverlight's dependency property system (DependencyObject, DependencyProperty, PropertyMetadata).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("Host")]
[assembly: InternalsVisibleTo("BELSATEC.Tests")]

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            PropertyChangedCallback = propertyChangedCallback;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        internal object DefaultValue { get; private set; }

        internal PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new UnsetMarker();

        static readonly Dictionary<Tuple<Type, string>, DependencyProperty> _registered = new Dictionary<Tuple<Type, string>, DependencyProperty>();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Callback = metadata != null ? metadata.PropertyChangedCallback : null;
            // No default, or null for a value type, gives the type's own default (0, false...).
            object value = metadata != null ? metadata.DefaultValue : null;
            DefaultValue = value == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null ? Activator.CreateInstance(propertyType) : value;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        internal object DefaultValue { get; private set; }

        internal PropertyChangedCallback Callback { get; private set; }

        // Only DataContext inherits its value down the tree.
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            if (name == null || propertyType == null || ownerType == null)
            {
                throw new ArgumentNullException(name == null ? "name" : propertyType == null ? "propertyType" : "ownerType");
            }

            DependencyProperty dp = new DependencyProperty(name, propertyType, ownerType, typeMetadata);

            lock (_registered)
            {
                Tuple<Type, string> key = Tuple.Create(ownerType, name);

                if (_registered.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format("The property '{0}' is already registered on {1}.", name, ownerType));
                }

                _registered.Add(key, dp);
            }

            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }

        /// <summary>
        /// Finds a property registered on the type or one of its base types.
        /// </summary>
        internal static DependencyProperty FromName(Type ownerType, string name)
        {
            for (Type t = ownerType; t != null; t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                DependencyProperty dp;

                lock (_registered)
                {
                    if (_registered.TryGetValue(Tuple.Create(t, name), out dp))
                    {
                        return dp;
                    }
                }
            }

            return null;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }

        sealed class UnsetMarker
        {
            public override string ToString()
            {
                return "{DependencyProperty.UnsetValue}";
            }
        }
    }

    /// <summary>
    /// Holds per-object property values in three layers: local, style, theme style.
    /// </summary>
    public class DependencyObject
    {
        internal const int LocalLayer = 0, StyleLayer = 1, ThemeLayer = 2;

        Dictionary<DependencyProperty, object[]> _values;

        // Raised after every change of the effective value of any property (used by bindings).
        internal event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }

            object[] layers;

            if (_values != null && _values.TryGetValue(dp, out layers))
            {
                foreach (object value in layers)
                {
                    if (value != DependencyProperty.UnsetValue)
                    {
                        return value;
                    }
                }
            }

            DependencyObject parent = dp.Inherits ? InheritanceParent : null;

            return parent != null ? parent.GetValue(dp) : dp.DefaultValue;
        }

        /// <summary>
        /// Only SetValue, ClearValue and SetLayer check the thread here; GetValue and
        /// ReadLocalValue work from any thread, unlike Silverlight, which throws
        /// UnauthorizedAccessException for cross-thread reads too.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            CheckThread();
            SetLayer(dp, LocalLayer, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            CheckThread();
            SetLayer(dp, LocalLayer, DependencyProperty.UnsetValue);
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object[] layers;

            return _values != null && _values.TryGetValue(dp, out layers) ? layers[LocalLayer] : DependencyProperty.UnsetValue;
        }

        internal bool HasOwnValue(DependencyProperty dp)
        {
            object[] layers;

            return _values != null && _values.TryGetValue(dp, out layers) && Array.Exists(layers, v => v != DependencyProperty.UnsetValue);
        }

        // The parent a DataContext is inherited from.
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        /// <summary>
        /// Sets (or, with UnsetValue, clears) one layer and reports a change of the effective value.
        /// </summary>
        internal void SetLayer(DependencyProperty dp, int layer, object value)
        {
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }

            // A value whose type does not match PropertyType is converted through
            // XamlReader.ChangeType here, so setting 100 as an int on a double property stores
            // 100.0; Silverlight instead throws ArgumentException for a value of the wrong type.
            if (value != DependencyProperty.UnsetValue)
            {
                value = Coerce(dp, value);
            }

            object oldValue = GetValue(dp);

            if (_values == null)
            {
                _values = new Dictionary<DependencyProperty, object[]>();
            }

            object[] layers;

            if (!_values.TryGetValue(dp, out layers))
            {
                layers = new[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
                _values.Add(dp, layers);
            }

            layers[layer] = value;
            object newValue = GetValue(dp);

            if (!Equals(oldValue, newValue))
            {
                RaiseChanged(dp, oldValue, newValue);
            }
        }

        internal void RaiseChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            DependencyPropertyChangedEventArgs e = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);

            if (dp.Callback != null)
            {
                dp.Callback(this, e);
            }

            OnValueChanged(e);

            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        static object Coerce(DependencyProperty dp, object value)
        {
            Type type = dp.PropertyType;

            if (value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value))
            {
                return value;
            }

            return XamlReader.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static void CheckThread()
        {
            if (!Dispatcher.IsUIThreadOrNone)
            {
                throw new UnauthorizedAccessException("Invalid cross-thread access.");
            }
        }
    }

    /// <summary>
    /// Turns text into T through T's static Parse(string) or a constructor taking a string.
    /// </summary>
    internal sealed class TextConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;

            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            MethodInfo parse = typeof(T).GetMethod("Parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);

            return XamlReader.Invoke(() => parse != null ? parse.Invoke(null, new object[] { text }) : Activator.CreateInstance(typeof(T), text));
        }
    }
}
