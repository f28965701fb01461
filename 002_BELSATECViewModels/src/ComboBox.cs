/*
 * Extends Selector, which owns the item list, with combo-box options: IsEditable, HasOnChange,
 * AutoSelectionStart, Shift and LocalAccelerators. Each option is a backing field whose setter
 * goes through CheckForPropertyChange under its name constant. No option here affects the items.
 */
using System.ComponentModel;

namespace BELSATEC.ViewModels
{
    public class ComboBox : Selector
    {
        public const string IsEditablePropertyName = "IsEditable";
        bool _backingIsEditable;
        [DefaultValue(false)]
        public bool IsEditable
        {
            get { return _backingIsEditable; }
            set { CheckForPropertyChange(IsEditablePropertyName, ref _backingIsEditable, value); }
        }
        public const string HasOnChangePropertyName = "HasOnChange";
        bool _backingHasOnChange;
        [DefaultValue(false)]
        public bool HasOnChange
        {
            get { return _backingHasOnChange; }
            set { CheckForPropertyChange(HasOnChangePropertyName, ref _backingHasOnChange, value); }
        }
        public const string AutoSelectionStartPropertyName = "AutoSelectionStart";
        AutoSelectionStart _backingAutoSelectionStart;
        /// <summary>
        /// DefaultValue is only metadata; the field's real starting value is the enum's zero
        /// member, whatever that is.
        /// </summary>
        [DefaultValue(AutoSelectionStart.StartAtCurrent)]
        public AutoSelectionStart AutoSelectionStart
        {
            get { return _backingAutoSelectionStart; }
            set { CheckForPropertyChange(AutoSelectionStartPropertyName, ref _backingAutoSelectionStart, value); }
        }

        /// <summary>
        /// Shift has the same name, type and declared default as the Shift property on Edit, but
        /// the two are separate fields with no link between them.
        /// </summary>
        public const string ShiftPropertyName = "Shift";
        CharacterShift _backingShift;
        [DefaultValue(CharacterShift.None)]
        public CharacterShift Shift
        {
            get { return _backingShift; }
            set { CheckForPropertyChange(ShiftPropertyName, ref _backingShift, value); }
        }

        public const string LocalAcceleratorsPropertyName = "LocalAccelerators";
        bool _backingLocalAccelerators;
        [DefaultValue(false)]
        public bool LocalAccelerators
        {
            get { return _backingLocalAccelerators; }
            set { CheckForPropertyChange(LocalAcceleratorsPropertyName, ref _backingLocalAccelerators, value); }
        }
    }
}
