/*
 * Trigger action that calls PostData on the shared ServerActionQueue.Current whenever it fires,
 * ignoring the trigger's parameter.
 */
using BELSATEC.ViewModels.ServerActions;
using System.Windows;

namespace BELSATEC.Components
{
    public class PostData : System.Windows.Interactivity.TriggerAction<DependencyObject>
    {
        protected override void Invoke(
            object parameter)
        {
            ServerActionQueue.Current.PostData();
        }
    }
}
