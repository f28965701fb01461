/*
 * Writes a value into its own Property dependency property when the trigger fires; a binding on
 * Property is the only way that value reaches anything else.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public class SetPropertyAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty PropertyProperty = DependencyProperty.Register("Property", typeof(object), typeof(SetPropertyAction), null);

        public const string PropertyPropertyName = "Property";

        public object Property
        {
            get
            {
                return GetValue(PropertyProperty);
            }
            set
            {
                SetValue(PropertyProperty, value);
            }
        }


        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(SetPropertyAction), null);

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

        protected override void Invoke(object parameter)
        {
            // A null Value means the trigger's parameter is written instead, so setting Value to
            // null on purpose cannot clear the target.
            Property = Value ?? parameter;
        }
    }
}
