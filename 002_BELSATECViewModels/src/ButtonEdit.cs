/*
 * A view model pairing an Edit with an ActionView held in Button. Each setter hands its name
 * constant, its backing field and the new value to CheckForPropertyChange.
 */
namespace BELSATEC.ViewModels
{
    public class ButtonEdit : ViewModel
    {
        public const string EditPropertyName = "Edit";
        Edit _backingEdit;
        public Edit Edit
        {
            get { return _backingEdit; }
            set { CheckForPropertyChange(EditPropertyName, ref _backingEdit, value); }
        }
        public const string ButtonPropertyName = "Button";
        ActionView _backingButton;
        public ActionView Button
        {
            get { return _backingButton; }
            set { CheckForPropertyChange(ButtonPropertyName, ref _backingButton, value); }
        }
    }
}
