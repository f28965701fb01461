// Stand-in for Blend's Microsoft.Expression.Interactivity.VisualStateUtilities.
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
