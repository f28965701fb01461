/*
 * Sets a writable public Handled property on the trigger's argument to true through reflection, so
 * any argument type with one works; a null argument or one without it is ignored.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Reflection;

namespace BELSATEC.Components
{
    public class RoutedEventHandledAction : TriggerAction<UIElement>
    {
        protected override void Invoke(object parameter)
        {
            if (parameter != null)
            {
                var property = parameter.GetType().GetProperty("Handled");
                if (property != null && property.CanWrite)
                    property.SetValue(parameter, true, null);
            }
        }
    }
}
