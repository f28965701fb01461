/*
 * Adds an optional LocalAcceleratorManager that gets the first say over each key press before the
 * standard time up-down control handles it.
 */
using System.Windows;
using System.Windows.Input;

namespace BELSATEC.Components
{
    public class TimeUpDown : System.Windows.Controls.TimeUpDown
    {
        public const string AcceleratorManagerPropertyName = "AcceleratorManager";
        public static readonly DependencyProperty AcceleratorManagerProperty = DependencyProperty.Register(AcceleratorManagerPropertyName, typeof(LocalAcceleratorManager), typeof(TimeUpDown), null);

        public TimeUpDown()
        {
            this.DefaultStyleKey = typeof(TimeUpDown);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Three outcomes: null, or no manager, lets the key reach the control as usual; false
            // keeps the control from processing it without marking it handled; true lets the
            // control process it and then marks it handled.
            var handled = (this.AcceleratorManager != null) ? this.AcceleratorManager.CanHandleAccelerator(e.Key) : null;
            if (!handled ?? false)
                return;
            base.OnKeyDown(e);
            if (handled ?? false)
                e.Handled = true;
        }

        public LocalAcceleratorManager AcceleratorManager
        {
            get { return (LocalAcceleratorManager)GetValue(AcceleratorManagerProperty); }
            set { SetValue(AcceleratorManagerProperty, value); }
        }
    }
}
