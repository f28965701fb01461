/*
 * Trigger that runs its actions on each key press of its element, passing the key arguments along,
 * unless the accelerator service claims the key.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
  public class LocalKeyTrigger : TriggerBase<UIElement>
  {
    protected override void OnAttached()
    {
      base.OnAttached();

      Observable.FromEventPattern<KeyEventArgs>(AssociatedObject, "KeyDown")
        .Subscribe(e =>
          {
            // With no service set, every key runs the actions.
            if (AcceleratorService == null || !AcceleratorService.WantHandleAccelerator(e.EventArgs.Key))
              InvokeActions(e.EventArgs);
          });
    }

    public static readonly DependencyProperty AcceleratorServiceProperty = DependencyProperty.Register("AcceleratorService", typeof (AcceleratorService), typeof (LocalKeyTrigger), null);
    public AcceleratorService AcceleratorService
    {
      get { return (AcceleratorService) GetValue(AcceleratorServiceProperty); }
      set { SetValue(AcceleratorServiceProperty, value); }
    }
    public const string AcceleratorServicePropertyName = "AcceleratorService";
  }
}
