/*
 * Decides who handles a key press (local accelerators, the accelerator service, or neither) from
 * three bindable properties.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
  public class LocalAcceleratorManager : DependencyObject
  {
    /// <summary>
    /// Returns true when local accelerators are enabled and one matches the key with the modifiers
    /// held now, false when the service wants the key, and null when neither claims it; local
    /// accelerators win when both could.
    /// </summary>
    public bool? CanHandleAccelerator(Key key)
    {
      if (EnableLocalAccelerators && LocalAccelerators.HasAccelerator(key, Keyboard.Modifiers))
        return true;
      if (AcceleratorService != null && AcceleratorService.WantHandleAccelerator(key))
        return false;
      return null;
    }

    /// <summary>
    /// May be left null, in which case the service never claims a key.
    /// </summary>
    public static readonly DependencyProperty AcceleratorServiceProperty = DependencyProperty.Register("AcceleratorService", typeof (AcceleratorService), typeof (LocalAcceleratorManager), null);
    public AcceleratorService AcceleratorService
    {
      get { return (AcceleratorService) GetValue(AcceleratorServiceProperty); }
      set { SetValue(AcceleratorServiceProperty, value); }
    }
    public const string AcceleratorServicePropertyName = "AcceleratorService";

    /// <summary>
    /// Registered without metadata, so it starts false and local accelerators stay off until set.
    /// </summary>
    public static readonly DependencyProperty EnableLocalAcceleratorsProperty = DependencyProperty.Register("EnableLocalAccelerators", typeof (Boolean), typeof (LocalAcceleratorManager), null);
    public bool EnableLocalAccelerators
    {
      get { return (bool) GetValue(EnableLocalAcceleratorsProperty); }
      set { SetValue(EnableLocalAcceleratorsProperty, value); }
    }
    public const string LocalAcceleratorPrecedencePropertyName = "EnableLocalAccelerators";

    public static readonly DependencyProperty LocalAcceleratorsProperty = DependencyProperty.Register("LocalAccelerators", typeof (Accelerators), typeof (LocalAcceleratorManager), null);
    public Accelerators LocalAccelerators
    {
      get { return (Accelerators) GetValue(LocalAcceleratorsProperty); }
      set { SetValue(LocalAcceleratorsProperty, value); }
    }
    public const string LocalAcceleratorsPropertyName = "LocalAccelerators";
  }
}
