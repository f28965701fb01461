// Stand-in for Blend's Microsoft.Expression.Interactivity.VisualStateUtilities and Microsoft.Expression.Interactivity.Core.CallMethodAction.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Expression.Interactivity
{
    public static class VisualStateUtilities
    {
        /// <summary>
        /// Moves a control to the named state; other elements have no states here.
        /// </summary>
        public static bool GoToState(FrameworkElement element, string stateName, bool useTransitions)
        {
            Control control = element as Control;

            return control != null && !string.IsNullOrEmpty(stateName) && VisualStateManager.GoToState(control, stateName, useTransitions);
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Calls the named method, one without parameters, of the associated element.
    /// </summary>
    public class CallMethodAction : System.Windows.Interactivity.TriggerAction<DependencyObject>
    {
        public string MethodName { get; set; }

        protected override void Invoke(object parameter)
        {
            AssociatedObject.GetType().GetMethod(MethodName, System.Type.EmptyTypes).Invoke(AssociatedObject, null);
        }
    }
}
