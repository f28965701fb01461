using System.Windows;
using System.Windows.Input;
using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    /// <summary>
    /// ComboBox that holds back keys wanted as accelerators, so the view can handle them.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        public const string AcceleratorServicePropertyName = "AcceleratorService";
        public static readonly DependencyProperty AcceleratorServiceProperty =
            DependencyProperty.Register(AcceleratorServicePropertyName, typeof(AcceleratorService), typeof(ComboBox), null);

        public ComboBox()
        {
            DefaultStyleKey = typeof(ComboBox);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // For the Silverlight ComboBox, setting IsDropDownOpen to true only opens the drop-down but does not change the selected item, unlike the WPF ComboBox.
            // Therefore, we pass the accelerators along only if the drop-down is closed. We also check to see if the combobox has an accelerator -
            // This handles the issue that in Silverlight on Windows, Alt cannot have an accelerator as it opens the drop-down.
            if (!IsDropDownOpen && (AcceleratorService != null) && AcceleratorService.WantHandleAccelerator(e.Key))
            {
                // The key is left unhandled here, so the accelerator service can act on it instead
                // of the list.
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The AcceleratorService set on the parent View, used to determine if this ComboBox handles accelerator.
        /// </summary>
        public AcceleratorService AcceleratorService
        {
            get { return (AcceleratorService)GetValue(AcceleratorServiceProperty); }
            set { SetValue(AcceleratorServiceProperty, value); }
        }
    }
}
