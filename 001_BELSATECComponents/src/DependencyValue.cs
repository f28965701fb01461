/*
 * Holds one value of any type in a DependencyObject, so it can be set, read or bound through the
 * Value dependency property, which starts as null.
 */
using System.Windows;

namespace BELSATEC.Components
{
    public class DependencyValue : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DependencyValue), null);

        public const string ValuePropertyName = "Value";

        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
