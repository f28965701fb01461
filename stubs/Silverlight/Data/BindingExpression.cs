// Stand-in for Silverlight's BindingExpressionBase, BindingExpression and BindingOperations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Markup;

namespace System.Windows
{
    public abstract class BindingExpressionBase
    {
        internal BindingExpressionBase()
        {
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// Makes bindings live and remembers them per target and property.
    /// </summary>
    public static class BindingOperations
    {
        static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, BindingExpression>> _expressions = new ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, BindingExpression>>();

        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            return SetBinding(target, dp, binding, null, null);
        }

        /// <summary>
        /// templatedParent serves RelativeSource TemplatedParent and TemplateBinding; names is the
        /// x:Name scope of the markup the binding was written in (for ElementName).
        /// </summary>
        internal static BindingExpression SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding, DependencyObject templatedParent, IDictionary<string, object> names)
        {
            if (target == null || dp == null || binding == null)
            {
                throw new ArgumentNullException(target == null ? "target" : dp == null ? "dp" : "binding");
            }

            Binding description = binding as Binding;

            if (description == null)
            {
                throw new ArgumentException("Only Binding is supported.", "binding");
            }

            Dictionary<DependencyProperty, BindingExpression> map = _expressions.GetOrCreateValue(target);
            BindingExpression old;

            if (map.TryGetValue(dp, out old))
            {
                old.Detach();
            }

            BindingExpression expression = new BindingExpression(description, target, dp, templatedParent ?? XamlReader.GetTemplatedParent(target), names);
            map[dp] = expression;
            expression.Attach();

            return expression;
        }

        internal static BindingExpression GetBindingExpression(DependencyObject target, DependencyProperty dp)
        {
            Dictionary<DependencyProperty, BindingExpression> map;
            BindingExpression expression;

            return target != null && dp != null && _expressions.TryGetValue(target, out map) && map.TryGetValue(dp, out expression) ? expression : null;
        }

        internal static void ClearBinding(DependencyObject target, DependencyProperty dp)
        {
            BindingExpression expression = GetBindingExpression(target, dp);

            if (expression != null)
            {
                expression.Detach();
                target.ClearValue(dp);
            }
        }

        internal static void Forget(DependencyObject target, DependencyProperty dp, BindingExpression expression)
        {
            Dictionary<DependencyProperty, BindingExpression> map;

            if (_expressions.TryGetValue(target, out map) && map.ContainsKey(dp) && map[dp] == expression)
            {
                map.Remove(dp);
            }
        }
    }

    /// <summary>
    /// A live binding: follows its source path and writes the target; TwoWay writes back.
    /// </summary>
    public sealed class BindingExpression : BindingExpressionBase
    {
        static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en-US");

        readonly DependencyObject _target;
        readonly DependencyProperty _property;
        readonly DependencyObject _templatedParent;
        readonly IDictionary<string, object> _names;
        readonly List<Action> _unsubscribe = new List<Action>();
        object _leafHolder;
        PathStep _leafStep;
        bool _resolved;
        int _writing;
        bool _pushing;
        bool _written;
        bool _cleared;
        bool _detached;
        FrameworkElement _loadedSource;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty dp, DependencyObject templatedParent, IDictionary<string, object> names)
        {
            ParentBinding = binding;
            _target = target;
            _property = dp;
            _templatedParent = templatedParent;
            _names = names;
        }

        public Binding ParentBinding { get; private set; }

        /// <summary>
        /// Without ConverterCulture this is always en-US, whereas Silverlight takes the culture
        /// from the target element's Language, which only defaults to en-US.
        /// </summary>
        CultureInfo Culture
        {
            get { return ParentBinding.ConverterCulture ?? DefaultCulture; }
        }

        bool UsesDataContext
        {
            get { return ParentBinding.Source == null && ParentBinding.ElementName == null && ParentBinding.RelativeSource == null; }
        }

        internal void Attach()
        {
            _target.ValueChanged += OnTargetChanged;

            // Sources found through the tree are looked for again once the element is loaded.
            if (!UsesDataContext && ParentBinding.Source == null || UsesDataContext && _property == FrameworkElement.DataContextProperty)
            {
                _loadedSource = _target as FrameworkElement;

                if (_loadedSource != null)
                {
                    _loadedSource.Loaded += OnLoaded;
                }
            }

            Refresh();
        }

        internal void Detach()
        {
            if (_detached)
            {
                return;
            }

            _detached = true;
            _target.ValueChanged -= OnTargetChanged;

            if (_loadedSource != null)
            {
                _loadedSource.Loaded -= OnLoaded;
            }

            Unlisten();
            BindingOperations.Forget(_target, _property, this);
        }

        /// <summary>
        /// Writes the target's current value to the source property.
        /// </summary>
        public void UpdateSource()
        {
            if (_detached || !_resolved || _leafHolder == null)
            {
                return;
            }

            Type type = StepType(_leafHolder, _leafStep) ?? typeof(object);
            object value = _target.GetValue(_property);

            try
            {
                if (ParentBinding.Converter != null)
                {
                    value = ParentBinding.Converter.ConvertBack(value, type, ParentBinding.ConverterParameter, Culture);
                }

                if (value == DependencyProperty.UnsetValue)
                {
                    return;
                }

                value = XamlReader.ChangeType(value, type, Culture);
            }
            catch (Exception)
            {
                // A value the source cannot take is dropped, as a failed validation would.
                return;
            }

            _pushing = true;

            try
            {
                SetStep(_leafHolder, _leafStep, value);
            }
            finally
            {
                _pushing = false;
            }
        }

        /// <summary>
        /// Finds the source again, follows the path (listening at every step) and writes the target.
        /// </summary>
        internal void Refresh()
        {
            if (_detached || _pushing)
            {
                return;
            }

            Unlisten();
            bool found;
            object value = ResolveSource(out found);
            _leafHolder = null;
            _leafStep = null;
            List<PathStep> steps = ParentBinding.Path != null ? ParentBinding.Path.Steps : new List<PathStep>();

            for (int i = 0; found && i < steps.Count; i++)
            {
                if (value == null)
                {
                    found = false;
                    break;
                }

                if (ParentBinding.Mode != BindingMode.OneTime)
                {
                    Listen(value, steps[i]);
                }

                _leafHolder = value;
                _leafStep = steps[i];
                found = TryGetStep(value, steps[i], out value);
            }

            _resolved = found;
            WriteTarget(value, found);
        }

        object ResolveSource(out bool found)
        {
            Binding binding = ParentBinding;
            found = true;

            // Source wins here when several of Source, ElementName and RelativeSource are set,
            // whereas Silverlight's Binding refuses a second one with InvalidOperationException.
            if (binding.Source != null)
            {
                return binding.Source;
            }

            if (binding.ElementName != null)
            {
                object element = FindElement(binding.ElementName);
                found = element != null;

                return element;
            }

            if (binding.RelativeSource != null)
            {
                switch (binding.RelativeSource.Mode)
                {
                    case RelativeSourceMode.Self:
                        return _target;
                    case RelativeSourceMode.TemplatedParent:
                        DependencyObject templatedParent = _templatedParent ?? XamlReader.GetTemplatedParent(_target);
                        found = templatedParent != null;

                        return templatedParent;
                    default:
                        int level = Math.Max(1, binding.RelativeSource.AncestorLevel);

                        for (DependencyObject d = ParentOf(_target); d != null; d = ParentOf(d))
                        {
                            if ((binding.RelativeSource.AncestorType == null || binding.RelativeSource.AncestorType.IsInstanceOfType(d)) && --level == 0)
                            {
                                return d;
                            }
                        }

                        found = false;

                        return null;
                }
            }

            // A bound DataContext reads the parent's, since its own is the binding's result.
            DependencyObject holder = _target;

            if (_property == FrameworkElement.DataContextProperty)
            {
                holder = ParentOf(_target);

                if (holder == null)
                {
                    found = false;

                    return null;
                }

                DependencyObject parent = holder;
                EventHandler<DependencyPropertyChangedEventArgs> handler = (s, e) => { if (e.Property == FrameworkElement.DataContextProperty) Refresh(); };
                parent.ValueChanged += handler;
                _unsubscribe.Add(() => parent.ValueChanged -= handler);
            }

            return holder.GetValue(FrameworkElement.DataContextProperty);
        }

        object FindElement(string name)
        {
            object found;

            if (_names != null && _names.TryGetValue(name, out found))
            {
                return found;
            }

            for (DependencyObject d = _target; d != null; d = ParentOf(d))
            {
                found = XamlReader.FindNameInScope(d, name);

                if (found == null && d is FrameworkElement)
                {
                    try
                    {
                        found = ((FrameworkElement)d).FindName(name);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        static DependencyObject ParentOf(DependencyObject d)
        {
            return d.InheritanceParent;
        }

        void WriteTarget(object value, bool found)
        {
            Binding binding = ParentBinding;
            CultureInfo culture = Culture;

            try
            {
                if (found && binding.Converter != null)
                {
                    value = binding.Converter.Convert(value, _property.PropertyType, binding.ConverterParameter, culture);
                    found = value != DependencyProperty.UnsetValue;
                }

                if (found && value == null && binding.TargetNullValue != null)
                {
                    value = binding.TargetNullValue;
                }
                else if (found && value != null && binding.StringFormat != null)
                {
                    value = string.Format(culture, binding.StringFormat.Contains("{") ? binding.StringFormat : "{0:" + binding.StringFormat + "}", value);
                }

                if (found)
                {
                    value = XamlReader.ChangeType(value, _property.PropertyType, culture);
                }
            }
            catch (Exception)
            {
                found = false;
            }

            if (!found)
            {
                try
                {
                    found = binding.FallbackValue != null;
                    value = found ? XamlReader.ChangeType(binding.FallbackValue, _property.PropertyType, culture) : null;
                }
                catch (Exception)
                {
                    found = false;
                }
            }

            // A local value cleared by someone else ends the binding.
            if (_written && !_cleared && _target.ReadLocalValue(_property) == DependencyProperty.UnsetValue)
            {
                Detach();

                return;
            }

            if (!found && (!_written || _cleared))
            {
                return;
            }

            _writing++;

            try
            {
                if (found)
                {
                    _target.SetValue(_property, value);
                }
                else
                {
                    _target.ClearValue(_property);
                }
            }
            finally
            {
                _writing--;
            }

            _written = true;
            _cleared = !found;
        }

        void OnTargetChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_detached)
            {
                return;
            }

            // A local value set on a OneWay or OneTime target leaves the binding attached here, so
            // the next source change overwrites it; Silverlight instead drops such a binding when
            // a local value replaces it.
            if (e.Property == _property)
            {
                if (_writing > 0)
                {
                    return;
                }

                if (_target.ReadLocalValue(_property) == DependencyProperty.UnsetValue)
                {
                    // Our value was cleared: the binding ends; else an inherited DataContext moved.
                    if (_written && !_cleared)
                    {
                        Detach();
                    }
                    else if (_property == FrameworkElement.DataContextProperty)
                    {
                        Refresh();
                    }
                }
                else if (ParentBinding.Mode == BindingMode.TwoWay && ParentBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit)
                {
                    // With UpdateSourceTrigger.Default every change is written back at once,
                    // whereas in Silverlight Default on TextBox.Text writes back only when the box
                    // loses focus.
                    UpdateSource();
                }
            }
            else if (e.Property == FrameworkElement.DataContextProperty && UsesDataContext || !_resolved && !UsesDataContext && ParentBinding.Source == null)
            {
                Refresh();
            }
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        void Listen(object source, PathStep step)
        {
            INotifyPropertyChanged notifier = source as INotifyPropertyChanged;

            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step.Name || step.Index != null && e.PropertyName == "Item[]")
                    {
                        Refresh();
                    }
                };
                notifier.PropertyChanged += handler;
                _unsubscribe.Add(() => notifier.PropertyChanged -= handler);
            }

            DependencyObject d = source as DependencyObject;
            DependencyProperty dp = step.Property ?? (d != null && step.Name != null ? XamlReader.FindDependencyProperty(d.GetType(), step.Name) : null);

            if (dp != null)
            {
                EventHandler<DependencyPropertyChangedEventArgs> handler = (s, e) => { if (e.Property == dp) Refresh(); };
                d.ValueChanged += handler;
                _unsubscribe.Add(() => d.ValueChanged -= handler);
            }

            INotifyCollectionChanged collection = source as INotifyCollectionChanged;

            if (collection != null && step.Index != null)
            {
                NotifyCollectionChangedEventHandler handler = (s, e) => Refresh();
                collection.CollectionChanged += handler;
                _unsubscribe.Add(() => collection.CollectionChanged -= handler);
            }
        }

        void Unlisten()
        {
            foreach (Action unsubscribe in _unsubscribe)
            {
                unsubscribe();
            }

            _unsubscribe.Clear();
        }

        #region Path steps

        static bool TryGetStep(object source, PathStep step, out object value)
        {
            value = null;

            try
            {
                DependencyObject d = source as DependencyObject;

                if (step.Property != null)
                {
                    value = d != null ? d.GetValue(step.Property) : null;

                    return d != null;
                }

                if (step.Index != null)
                {
                    return TryIndex(source, step.Index, out value);
                }

                PropertyInfo property = XamlReader.FindProperty(source.GetType(), step.Name);

                if (property != null && property.GetGetMethod() != null)
                {
                    value = property.GetValue(source);

                    return true;
                }

                DependencyProperty dp = d != null ? XamlReader.FindDependencyProperty(d.GetType(), step.Name) : null;

                if (dp != null)
                {
                    value = d.GetValue(dp);

                    return true;
                }
            }
            catch (Exception)
            {
                // A getter that throws leaves the path unresolved.
            }

            return false;
        }

        static bool TryIndex(object source, string index, out object value)
        {
            value = null;
            IList list = source as IList;
            IDictionary dictionary = source as IDictionary;
            int position;

            if (list != null && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
            {
                if (position < 0 || position >= list.Count)
                {
                    return false;
                }

                value = list[position];

                return true;
            }

            if (dictionary != null)
            {
                if (!dictionary.Contains(index))
                {
                    return false;
                }

                value = dictionary[index];

                return true;
            }

            PropertyInfo indexer = Indexer(source);

            if (indexer == null)
            {
                return false;
            }

            value = indexer.GetValue(source, new[] { XamlReader.ChangeType(index, indexer.GetIndexParameters()[0].ParameterType, CultureInfo.InvariantCulture) });

            return true;
        }

        static PropertyInfo Indexer(object source)
        {
            return source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.GetIndexParameters().Length == 1);
        }

        static Type StepType(object source, PathStep step)
        {
            if (step.Property != null)
            {
                return step.Property.PropertyType;
            }

            if (step.Index != null)
            {
                PropertyInfo indexer = source is IList || source is IDictionary ? null : Indexer(source);

                return indexer != null ? indexer.PropertyType : typeof(object);
            }

            PropertyInfo property = XamlReader.FindProperty(source.GetType(), step.Name);

            if (property != null)
            {
                return property.PropertyType;
            }

            DependencyProperty dp = source is DependencyObject ? XamlReader.FindDependencyProperty(source.GetType(), step.Name) : null;

            return dp != null ? dp.PropertyType : null;
        }

        static void SetStep(object source, PathStep step, object value)
        {
            try
            {
                DependencyObject d = source as DependencyObject;
                DependencyProperty dp = step.Property ?? (d != null && step.Name != null ? XamlReader.FindDependencyProperty(d.GetType(), step.Name) : null);
                PropertyInfo property = step.Name != null && step.Property == null ? XamlReader.FindProperty(source.GetType(), step.Name) : null;

                if (step.Index != null)
                {
                    int position;

                    if (source is IList && int.TryParse(step.Index, NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
                    {
                        ((IList)source)[position] = value;
                    }
                    else if (source is IDictionary)
                    {
                        ((IDictionary)source)[step.Index] = value;
                    }
                }
                else if (property != null && property.GetSetMethod() != null)
                {
                    property.SetValue(source, value);
                }
                else if (dp != null)
                {
                    d.SetValue(dp, value);
                }
            }
            catch (Exception)
            {
                // The source refused the value; Silverlight reports this only through validation.
            }
        }

        #endregion
    }
}
