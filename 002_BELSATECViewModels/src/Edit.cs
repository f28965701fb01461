/*
 * An EditBased view model with edit options (MaxLength, IsNumeric, Justify, Picture, Shift,
 * AutoNext) and an AutoNextCommand. The constructor builds the command. Running it raises
 * AutoNextEvent, and whether it can run follows the AutoNext flag.
 */
using System;
using System.ComponentModel;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class Edit : EditBased
    {
        /// <summary>
        /// The command is created here rather than lazily, so AutoNextCommand is non-null as soon
        /// as the object exists.
        /// </summary>
        public Edit()
        {
            SetUpAutoNextCommand();
        }

        public const string MaxLengthPropertyName = "MaxLength";
        int _backingMaxLength;
        /// <summary>
        /// 0 is the declared default; nothing in this class enforces the length.
        /// </summary>
        [DefaultValue(0)]
        public int MaxLength
        {
            get { return _backingMaxLength; }
            set { CheckForPropertyChange(MaxLengthPropertyName, ref _backingMaxLength, value); }
        }
        public const string IsNumericPropertyName = "IsNumeric";
        bool _backingIsNumeric;
        [DefaultValue(false)]
        public bool IsNumeric
        {
            get { return _backingIsNumeric; }
            set { CheckForPropertyChange(IsNumericPropertyName, ref _backingIsNumeric, value); }
        }
        public const string JustifyPropertyName = "Justify";
        Justification _backingJustify;
        [DefaultValue(Justification.None)]
        public Justification Justify
        {
            get { return _backingJustify; }
            set { CheckForPropertyChange(JustifyPropertyName, ref _backingJustify, value); }
        }
        public const string PicturePropertyName = "Picture";
        string _backingPicture;
        public string Picture
        {
            get { return _backingPicture; }
            set { CheckForPropertyChange(PicturePropertyName, ref _backingPicture, value); }
        }
        public const string ShiftPropertyName = "Shift";
        CharacterShift _backingShift;
        [DefaultValue(CharacterShift.None)]
        public CharacterShift Shift
        {
            get { return _backingShift; }
            set { CheckForPropertyChange(ShiftPropertyName, ref _backingShift, value); }
        }
        public const string AutoNextPropertyName = "AutoNext";
        bool _backingAutoNext;
        [DefaultValue(false)]
        public bool AutoNext
        {
            get { return _backingAutoNext; }
            set { CheckForPropertyChange(AutoNextPropertyName, ref _backingAutoNext, value); }
        }
        /// <summary>
        /// Raised only through AutoNextCommand, with this Edit as sender and EventArgs.Empty as
        /// arguments.
        /// </summary>
        public event EventHandler AutoNextEvent;


        public ActionCommand AutoNextCommand { get; private set; }
        private void SetUpAutoNextCommand()
        {
            // The second delegate is the command's can-execute test. It reads AutoNext each time
            // it is asked, so toggling the property changes whether the command can run without
            // rebuilding it.
            AutoNextCommand = new ActionCommand(() =>
                {
                    // Checks for subscribers first, because invoking a null event delegate would
                    // throw.
                    if (AutoNextEvent != null)
                        AutoNextEvent(this, EventArgs.Empty);
                },
                                  () => AutoNext);
        }
    }
}
