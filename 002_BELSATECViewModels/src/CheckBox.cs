/*
 * A view model for a check box: label text, the IsNullable and HasOnChange flags, and the two
 * strings ValueChecked and ValueUnchecked. Every property follows one pattern: a public name
 * constant, a private backing field, and a setter that passes both to CheckForPropertyChange from
 * ViewModel.
 */
using System.ComponentModel;

namespace BELSATEC.ViewModels
{
    public class CheckBox : ViewModel
    {
        public const string TextPropertyName = "Text";
        string _backingText;
        public string Text
        {
            get { return _backingText; }
            set { CheckForPropertyChange(TextPropertyName, ref _backingText, value); }
        }
        public const string IsNullablePropertyName = "IsNullable";
        bool _backingIsNullable;
        /// <summary>
        /// DefaultValue is only metadata; the field starts false because that is bool's default, so
        /// the declared default and the real starting value agree.
        /// </summary>
        [DefaultValue(false)]
        public bool IsNullable
        {
            get { return _backingIsNullable; }
            set { CheckForPropertyChange(IsNullablePropertyName, ref _backingIsNullable, value); }
        }
        public const string HasOnChangePropertyName = "HasOnChange";
        bool _backingHasOnChange;
        [DefaultValue(false)]
        public bool HasOnChange
        {
            get { return _backingHasOnChange; }
            set { CheckForPropertyChange(HasOnChangePropertyName, ref _backingHasOnChange, value); }
        }

        /// <summary>
        /// ValueChecked and ValueUnchecked are strings, not bools; nothing in this class ties them
        /// to any check state, and both start null.
        /// </summary>
        public const string ValueCheckedPropertyName = "ValueChecked";
        string _backingValueChecked;
        public string ValueChecked
        {
            get { return _backingValueChecked; }
            set { CheckForPropertyChange(ValueCheckedPropertyName, ref _backingValueChecked, value); }
        }
        public const string ValueUncheckedPropertyName = "ValueUnchecked";
        string _backingValueUnchecked;
        public string ValueUnchecked
        {
            get { return _backingValueUnchecked; }
            set { CheckForPropertyChange(ValueUncheckedPropertyName, ref _backingValueUnchecked, value); }
        }
    }
}
