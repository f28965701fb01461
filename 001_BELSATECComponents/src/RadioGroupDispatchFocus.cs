using BELSATEC.Core;
using BELSATEC.ViewModels;
using nRoute.Components;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace BELSATEC.Components
{
    /// <summary>
    /// Puts keyboard focus on the checked radio button inside the panel.
    /// </summary>
    public class RadioGroupDispatchFocus
        : System.Windows.Interactivity.TriggerAction<Panel>
    {
        protected override void Invoke(
            object parameter)
        {
            // Focus at the start or when focus is being 
            // focus must be scheduled at Background priority
            // because there is still a need to restore focus
            // after added to the page.

            // Focus has to be grabbed when added to the screen

            var args =
                parameter as GotServerFocusArgs;
            // Acts only on the first call or when no server focus args are given.
            if (args == null || args.InitialCall)
            {
                // Queued on the dispatcher so the visual tree is in place before it is searched
                // for the checked button.
                AssociatedObject.Dispatcher.BeginInvoke(
                    () =>
                    {
                        var selected =
                            AssociatedObject
                                .WalkVisuals()
                                .OfType<RadioButton>()
                                .FirstOrDefault(
                                    b => b.IsChecked == true);
                        // Skipped when the button already has focus, so focus is not set again.
                        if (selected != null
                            && selected != FocusManager.GetFocusedElement())
                        {
                            selected.Focus();
                        }
                    });
            }
        }
    }
}
