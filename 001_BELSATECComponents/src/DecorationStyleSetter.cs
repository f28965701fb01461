/*
 * Applies one named decoration style to a single dependency property and undoes it later. The
 * owning behavior calls SynchronizeValue with a style, the shared SetterData for that style name
 * and a removal flag. The first style value whose selector tokens all appear in the behavior's
 * sorted element state is converted and set. The property's prior local value is saved on the
 * first application and put back when no value matches, when an ancestor already holds the style,
 * or when removal is requested.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using BELSATEC.ViewModels;
using nRoute.Components;
using nRoute.Components.TypeConverters;
using System.Linq;


namespace BELSATEC.Components
{
    public class DecorationStyleSetter : DependencyObject
    {
        public const string TargetObjectPropertyName = "TargetObject";
        /// <summary>
        /// When left null, SetterData falls back to the owning behavior's decorated element as the
        /// target.
        /// </summary>
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register(TargetObjectPropertyName, typeof(DependencyObject), typeof(DecorationStyleSetter), null);

        public const string TargetPropertyPropertyName = "TargetProperty";
        /// <summary>
        /// Name resolved against the target object to find the dependency property to set;
        /// SetterData caches that resolution on first use.
        /// </summary>
        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.Register(TargetPropertyPropertyName, typeof(string), typeof(DecorationStyleSetter), null);

        public const string SelectorPropertyName = "Selector";
        /// <summary>
        /// Colon-separated tokens added to every value's own selector, so setting "odd" makes a
        /// value with selector "hover" require both hover and odd.
        /// </summary>
        public static readonly DependencyProperty SelectorProperty =
            DependencyProperty.Register(SelectorPropertyName, typeof(string), typeof(DecorationStyleSetter), null);

        public const string ConverterPropertyName = "Converter";
        /// <summary>
        /// Optional; when null, string values go through ConverterHelper.ConvertToType to the
        /// resolved property type.
        /// </summary>
        public static readonly DependencyProperty ConverterProperty =
            DependencyProperty.Register(ConverterPropertyName, typeof(IValueConverter), typeof(DecorationStyleSetter), null);

        internal void SynchronizeValue(DecorationStylesBehavior behavior, DecorationStyle style, DecorationStylesBehavior.SetterData setterData, bool toRemove)
        {
            if (!toRemove)
            {
                // The order of OrderedValues decides priority: the first matching value wins and
                // later matching values are ignored.
                var decorationValue = style.OrderedValues.FirstOrDefault(v => SelectorMatch(DecorationValueOrderedSelector(behavior, v), behavior.OrderedElementState));
                if (decorationValue != null && behavior.CanApplyAttribute(style, this))
                {
                    // The local value is captured only on the first application, so switching
                    // between matching values across state changes still restores the value that
                    // was there before any decoration.
                    if (!setterData.StyleApplied)
                    {
                        setterData.FormerValue = setterData.DependencyObject.ReadLocalValue(setterData.DependencyProperty);
                        setterData.StyleApplied = true;
                    }

                    PropertyValueChanged(setterData, decorationValue.Value);
                    
                    return;
                }
            }

            // Restore Value

            if (setterData.StyleApplied)
            {
                // Reached on removal, when no value matches, or when CanApplyAttribute refuses
                // because an ancestor already applies this style.
                setterData.StyleApplied = false;
                RestoreFormerValue(setterData);
            }
        }

        /// <summary>
        /// Builds the sorted token list a value must match. With setter Selector "odd" and value
        /// Selector "hover", "hover:odd" splits and sorts to ["hover","odd"]; a value with a null
        /// Selector gets just ["odd"]. An empty setter Selector leaves the value's own
        /// OrderedSelector.
        /// </summary>
        private string[] DecorationValueOrderedSelector(DecorationStylesBehavior behavior, DecorationValue value)
        {
            var selector = Selector;

            if (!String.IsNullOrEmpty(selector))
            {
                if (value.Selector == null)
                    return selector.Split(new char[] { ':' }).OrderBy(v => v).ToArray();

                return String.Format("{0}:{1}", value.Selector, selector).Split(new char[] { ':' }).OrderBy(v => v).ToArray();
            }
            else
                return value.OrderedSelector;
        }

        /// <summary>
        /// Both arrays are sorted, so one forward scan checks that every selector token occurs in
        /// states. For selectors ["hover","odd"] against states ["even","hover","odd"], index 0
        /// skips "even", index 1 matches "hover" and index 2 matches "odd", giving true. Null
        /// selectors match any state, null states match nothing else, and a repeated token needs as
        /// many copies in states.
        /// </summary>
        private static bool SelectorMatch(string[] selectors, string[] states)
        {
            if (selectors == null)
                return true;

            if (states == null)
                return false;

            var lastIndex = -1; // Preserve the order
            foreach (var selector in selectors)
            {
                lastIndex++;
                while (lastIndex < states.Length && selector != states[lastIndex]) lastIndex++;
                if (lastIndex == states.Length) 
                    return false;
            }

            return true;
        }

        private void PropertyValueChanged(DecorationStylesBehavior.SetterData setterData, string value)
        {
            // A null string, or a conversion that yields null, clears the local value so the
            // property falls back to styles, inheritance or its default.
            var targetValue = value != null ?
                 (Converter != null ? Converter.Convert(value, setterData.PropertyType, null, CultureInfo.CurrentUICulture) : ConverterHelper.ConvertToType(value, setterData.PropertyType))
                 : null;

            if (targetValue == null)
                setterData.DependencyObject.ClearValue(setterData.DependencyProperty);
            else
                setterData.DependencyObject.SetValue(setterData.DependencyProperty, targetValue);
        }

        private void RestoreFormerValue(DecorationStylesBehavior.SetterData setterData)
        {
            // If the local value is already the saved one by reference, nothing is written and
            // FormerValue is kept.
            var value = setterData.DependencyObject.ReadLocalValue(setterData.DependencyProperty);
            if (value != setterData.FormerValue)
            {
                // UnsetValue means there was no local value before, so clearing rather than
                // setting returns the property to that condition.
                if (setterData.FormerValue != DependencyProperty.UnsetValue)
                    setterData.DependencyObject.SetValue(setterData.DependencyProperty, setterData.FormerValue);
                else
                    setterData.DependencyObject.ClearValue(setterData.DependencyProperty);

                setterData.FormerValue = DependencyProperty.UnsetValue;
            }
        }

        #region public DependencyObject TargetObject
        public DependencyObject TargetObject
        {
            get { return (DependencyObject)GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }
        #endregion

        #region public string TargetProperty
        public string TargetProperty
        {
            get { return (string)GetValue(TargetPropertyProperty); }
            set { SetValue(TargetPropertyProperty, value); }
        }
        #endregion

        #region public string Selector
        public string Selector
        {
            get { return (string)GetValue(SelectorProperty); }
            set { SetValue(SelectorProperty, value); }
        }
        #endregion

        #region public IValueConverter Converter
        public IValueConverter Converter
        {
            get { return (IValueConverter)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }
        #endregion
    }
}
