/*
 * Behavior that runs a bound command with local action arguments when called, attaching no
 * handlers of its own.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
  public class LocalActionCommand : Behavior<DependencyObject>
  {
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof (ICommand), typeof (LocalActionCommand), null);
    public ICommand Command
    {
      get { return (ICommand) GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }
    public const string CommandPropertyName = "Command";

    /// <summary>
    /// Does nothing when no command is bound or the command refuses these arguments.
    /// </summary>
    public void Invoke(LocalActionArgs args)
    {
      var command = Command;
      if (command != null && command.CanExecute(args))
        command.Execute(args);
    }
  }
}
