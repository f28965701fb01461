/*
 * Lets outside code fire the trigger's actions with local action arguments.
 */
using System.Windows;
using System.Windows.Interactivity;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
  public class LocalActionTrigger : TriggerBase<UIElement>
  {
    public void Invoke(LocalActionArgs args)
    {
      InvokeActions(args);
    }
  }
}
