/*
 * Adds an optional LocalAcceleratorManager that gets the first say over each key press before the
 * standard text box handles it.
 */
using System.Windows;
using System.Windows.Input;

namespace BELSATEC.Components
{
    public class TextBox : System.Windows.Controls.TextBox
    {
        public const string AcceleratorManagerPropertyName = "AcceleratorManager";
        public static readonly DependencyProperty AcceleratorManagerProperty = DependencyProperty.Register(AcceleratorManagerPropertyName, typeof(LocalAcceleratorManager), typeof(TextBox), null);

        public TextBox()
        {
            this.DefaultStyleKey = typeof(TextBox);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Three outcomes: null, or no manager, lets the key reach the text box as usual; false
            // keeps the text box from processing it without marking it handled; true lets the text
            // box process it and then marks it handled.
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
