using System;
using System.Windows;
using System.Windows.Data;

namespace BELSATEC.Components
{
    /// <summary>Converts a Boolean value to a non-Boolean value.</summary>
    public class BooleanSelectorConverter : DependencyObject, IValueConverter
    {
        /// <summary>Returns the value when the Boolean value to convert is true.</summary>
        public static readonly DependencyProperty TrueValueProperty =
            DependencyProperty.Register("TrueValue", typeof(object), typeof(BooleanSelectorConverter), null);

        /// <summary>Returns the value when the Boolean value to convert is false.</summary>
        public static readonly DependencyProperty FalseValueProperty =
            DependencyProperty.Register("FalseValue", typeof(object), typeof(BooleanSelectorConverter), null);

        /// <summary>Returns the value when the Boolean value to convert is true.</summary>
        public const string TrueValuePropertyName = "TrueValue";

        /// <summary>Returns the value when the Boolean value to convert is false.</summary>
        public const string FalseValuePropertyName = "FalseValue";

        /// <summary>Gets or sets the value when the Boolean value to convert is true.</summary>
        public object TrueValue
        {
            get { return GetValue(TrueValueProperty); }
            set { SetValue(TrueValueProperty, value); }
        }

        /// <summary>Gets or sets the value when the Boolean value to convert is false.</summary>
        public object FalseValue
        {
            get { return GetValue(FalseValueProperty); }
            set { SetValue(FalseValueProperty, value); }
        }

        /// <summary>Converts a Boolean value to a non-Boolean value.</summary>
        /// <param name="value">The Boolean value to convert.</param>
        /// <param name="targetType">The non-Boolean type to return.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a bool, for example while a
            // binding has not yet resolved.
            return (bool)value == false ? FalseValue : TrueValue;
        }

        /// <summary>Not supported.</summary>
        /// <param name="value">This value is not used.</param>
        /// <param name="targetType">This type is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
