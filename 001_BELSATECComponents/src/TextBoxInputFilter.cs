/*
 * Filters and reformats what the user types into an attached TextBox and mirrors its text in Value
 * both ways. With a Picture, each position is a placeholder ('A' letter, '#' digit, 'X' any) or a
 * literal copied as is. Typing overwrites in place, deleting turns placeholders back into spaces,
 * and the caret jumps over literals. Shift sets the case of typed characters, and AutoNext runs
 * when typing fills the last position. Enabling hooks the TextBox events; disabling, also done on
 * the first Unloaded, unhooks them and restores MaxLength.
 */
using System;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

using BELSATEC.ViewModels;

namespace BELSATEC.Components
{
    public class TextBoxInputFilter : Behavior<System.Windows.Controls.TextBox>
    {
        public const string ValuePropertyName = "Value";
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(ValuePropertyName, typeof(string), typeof(TextBoxInputFilter), new PropertyMetadata(OnValuePropertyChanged));

        public const string IsEnabledPropertyName = "IsEnabled";
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(IsEnabledPropertyName, typeof(bool), typeof(TextBoxInputFilter), new PropertyMetadata(false, OnIsEnabledPropertyChanged));

        public const string PicturePropertyName = "Picture";
        public static readonly DependencyProperty PictureProperty = DependencyProperty.Register(PicturePropertyName, typeof(string), typeof(TextBoxInputFilter), null);

        public const string ShiftPropertyName = "Shift";
        public static readonly DependencyProperty ShiftProperty = DependencyProperty.Register(ShiftPropertyName, typeof(CharacterShift), typeof(TextBoxInputFilter), null);

        public const string AutoNextPropertyName = "AutoNext";
        public static readonly DependencyProperty AutoNextProperty = DependencyProperty.Register(AutoNextPropertyName, typeof(ICommand), typeof(TextBoxInputFilter), null);

        /// <summary>
        /// Selection as it was before the latest edit; TextChanged sees only the text after it, so
        /// these tell which range the edit replaced.
        /// </summary>
        int _selectionStart = 0;
        int _selectionLength = 0;
        /// <summary>
        /// TextBox.MaxLength saved while a picture is active and restored by Disable.
        /// </summary>
        int _textBoxMaxLength = 0;
        /// <summary>
        /// Length cap the filter enforces itself: the picture length, or Int32.MaxValue without a
        /// picture.
        /// </summary>
        int _maxLength = Int32.MaxValue;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The first Unloaded switches the filter off, which removes its handlers through the
            // IsEnabled callback.
            Observable.FromEventPattern(this.AssociatedObject, "Unloaded")
                .Take(1)
                .Subscribe(_ => this.IsEnabled = false);
            // IsEnabled set before attaching found no TextBox, so enabling happens here.
            if (this.IsEnabled)
                this.Enable();
        }

        void IsEnabledChanged(bool isEnabled)
        {
            // Before attaching there is no TextBox to change; enabling is queued on the
            // dispatcher, while disabling happens at once.
            if (this.AssociatedObject != null)
                if (isEnabled)
                    this.AssociatedObject.Dispatcher.BeginInvoke(() => this.Enable());
                else
                    this.Disable();
        }

        void Enable()
        {
            _selectionStart = this.AssociatedObject.SelectionStart;
            _selectionLength = this.AssociatedObject.SelectionLength;
            if (!String.IsNullOrEmpty(this.Picture))
            {
                _textBoxMaxLength = this.AssociatedObject.MaxLength;
                // MaxLength 0 lifts the TextBox's own limit; the filter caps the length itself,
                // and an overwrite briefly leaves the text one character longer than the picture.
                this.AssociatedObject.MaxLength = 0;
                _maxLength = Picture.Length;
            }

            this.AssociatedObject.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            // ValueChanged re-adds the handler whenever IsEnabled is true, even before this
            // deferred call runs, so it is removed first to be added once.
            this.AssociatedObject.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
            this.AssociatedObject.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            this.AssociatedObject.SelectionChanged += new RoutedEventHandler(TextBox_SelectionChanged);
        }

        void Disable()
        {
            this.AssociatedObject.GotFocus -= new RoutedEventHandler(TextBox_GotFocus);
            this.AssociatedObject.SelectionChanged -= new RoutedEventHandler(TextBox_SelectionChanged);
            this.AssociatedObject.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);

            if (!String.IsNullOrEmpty(this.Picture))
            {
                this.AssociatedObject.MaxLength = _textBoxMaxLength;
                _textBoxMaxLength = 0;
                _maxLength = Int32.MaxValue;
            }
            _selectionStart = 0;
            _selectionLength = 0;
        }

        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Moves the caret forward to the first placeholder at or after it. Example: picture
            // "(###)" with the caret at 0 moves it to 1. With no picture, or the caret at or past
            // its end, nothing moves.
            var pos = this.AssociatedObject.SelectionStart;
            var picture = String.IsNullOrEmpty(this.Picture) ? String.Empty : this.Picture;
            while (pos < picture.Length && !IsPicturePlaceHolder(picture[pos]))
                ++pos;
            if (pos != this.AssociatedObject.SelectionStart)
                this.AssociatedObject.SelectionStart = pos;
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxInputFilter)d).ValueChanged((string)e.NewValue);
        }

        void ValueChanged(string value)
        {
            if (this.AssociatedObject != null)
            {
                // Detached so the written value is neither filtered nor copied back into Value.
                if (IsEnabled)
                    this.AssociatedObject.TextChanged -= new TextChangedEventHandler(TextBox_TextChanged);
                // Clearing the cached selection makes the next edit read as an insertion or a
                // deletion, not a replaced selection.
                _selectionStart = _selectionLength = 0;
                this.AssociatedObject.Text = value;
                if (IsEnabled)
                    this.AssociatedObject.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            }
        }

        /// <summary>
        /// Rebuilds the text from the untouched prefix, the filtered new characters, a refill of
        /// the removed range and the old tail.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string picture = String.IsNullOrEmpty(Picture) ? String.Empty : Picture;
            string oldValue = Value ?? String.Empty;
            var value = new StringBuilder(picture.Length);
            int sourcePos = _selectionStart;
            int diff = 0;

            // Three kinds of edit: a replaced selection, where diff counts the characters typed
            // over it; a deletion with nothing selected, recorded as _selectionLength removed
            // characters at the new caret; or an insertion, where diff counts the added
            // characters.
            if (_selectionLength > 0)
                diff = this.AssociatedObject.SelectionStart - _selectionStart;
            else if (this.AssociatedObject.Text.Length < oldValue.Length)
            {
                _selectionLength = oldValue.Length - this.AssociatedObject.Text.Length;
                sourcePos = _selectionStart = this.AssociatedObject.SelectionStart;
            }
            else
                diff = this.AssociatedObject.Text.Length - oldValue.Length;

            value.Append(this.AssociatedObject.Text.Substring(0, sourcePos));
            int i = sourcePos;
            // Example: picture "##-##", text "12-  " with the caret at 3; typing '3' gives "12-3
            // ", and this loop writes '3' at position 3.
            while (sourcePos < _selectionStart + diff)
            {
                // A picture literal is always written; a typed character equal to it is used up,
                // any other waits for the next position. A character past the picture's end, or
                // not fitting its placeholder, drops it and the rest of the input.
                if (!String.IsNullOrEmpty(picture))
                {
                    if (i >= picture.Length)
                    {
                        sourcePos = _selectionStart + diff;
                        break;
                    }
                    else if (IsPicturePlaceHolder(picture[i]))
                    {
                        if (IsConformToPicture(picture[i], this.AssociatedObject.Text[sourcePos]))
                            value.Append(ApplyShift(this.Shift, this.AssociatedObject.Text[sourcePos++]));
                        else
                        {
                            sourcePos = _selectionStart + diff;
                            break;
                        }
                    }
                    else
                    {
                        value.Append(picture[i]);
                        if (picture[i] == this.AssociatedObject.Text[sourcePos])
                            ++sourcePos;
                    }
                    ++i;
                }
                else
                    value.Append(ApplyShift(this.Shift, this.AssociatedObject.Text[sourcePos++]));
            }

            int pictPos = value.Length;
            if (!String.IsNullOrEmpty(picture))
            {
                // Typing overwrites: the old characters after the caret are skipped for each picture
                // position the input filled, so a refused key overwrites nothing.
                sourcePos += (_selectionLength == 0) ? i - _selectionStart : 0;
                // The removed range is refilled, placeholders as spaces and literals as they are.
                // Example: backspace at the end of "12-34" gives "12-3", refilled to "12-3 ".
                for (; i < Math.Min(_selectionStart + _selectionLength, picture.Length); ++i)
                    value.Append((IsPicturePlaceHolder(picture[i])) ? ' ' : picture[i]);
            }
            // The old tail is appended only up to _maxLength, so in the example above "12-3  "
            // ends as "12-3 ".
            int maxLength = _maxLength - value.Length;
            int len = this.AssociatedObject.Text.Length - sourcePos;
            value.Append(this.AssociatedObject.Text, sourcePos, Math.Max(0, Math.Min(maxLength, len)));
            // After typing, the caret skips following literals, so "12" typed into "##-##" leaves
            // it at 3, before the next placeholder.
            if (diff > 0 && !String.IsNullOrEmpty(picture))
                for (; pictPos < Math.Min(picture.Length, _maxLength) && !IsPicturePlaceHolder(picture[pictPos]); ++pictPos) ;

            var text = value.ToString();
            // Setting Value runs ValueChanged, which writes the text with this handler detached.
            if (Value != text)
                Value = text;
            // following is necessary because if Picture has changed, Value will not change
            else if (this.AssociatedObject.Text != text)
                ValueChanged(text);

            // pictPos is the end of what the filter wrote: the edit point after a deletion, or the
            // next placeholder after typing.
            if (this.AssociatedObject.SelectionStart != pictPos)
                this.AssociatedObject.SelectionStart = pictPos;

            // Only edits that added characters move on; without a picture the end is the TextBox
            // MaxLength.
            if (this.AutoNext != null && this.AutoNext.CanExecute(null) && diff > 0)
            {
                if ((!String.IsNullOrEmpty(picture) && this.AssociatedObject.SelectionStart == picture.Length)
                    || (String.IsNullOrEmpty(picture) && this.AssociatedObject.SelectionStart == this.AssociatedObject.MaxLength))
                    this.AutoNext.Execute(null);
            }

            // Value and the cached selection now match the displayed text, which the next edit
            // compares against.
            Value = this.AssociatedObject.Text;
            _selectionStart = this.AssociatedObject.SelectionStart;
            _selectionLength = this.AssociatedObject.SelectionLength;
        }

        void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            _selectionStart = this.AssociatedObject.SelectionStart;
            _selectionLength = this.AssociatedObject.SelectionLength;
        }

        /// <summary>
        /// Only placeholder characters accept input; any other picture character refuses
        /// everything.
        /// </summary>
        static bool IsConformToPicture(char type, char c)
        {
            switch (type)
            {
                case 'A':
                    return Char.IsLetter(c);
                case '#':
                    return Char.IsDigit(c);
                case 'X':
                    return true;
                default:
                    return false;
            }
        }

        static bool IsPicturePlaceHolder(char type)
        {
            switch (type)
            {
                case 'A': 
                case '#': 
                case 'X':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Char.ToLower and ToUpper use the current culture; any other shift leaves the character
        /// as typed.
        /// </summary>
        static char ApplyShift(CharacterShift shift, char c)
        {
            switch (shift)
            {
                case CharacterShift.Down:
                    return Char.ToLower(c);
                case CharacterShift.Up:
                    return Char.ToUpper(c);
                default:
                    return c;
            }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBoxInputFilter)d).IsEnabledChanged((bool)e.NewValue);
        }

        public string Picture
        {
            get { return (string)GetValue(PictureProperty); }
            set { SetValue(PictureProperty, value); }
        }

        public CharacterShift Shift
        {
            get { return (CharacterShift)GetValue(ShiftProperty); }
            set { SetValue(ShiftProperty, value); }
        }

        public ICommand AutoNext
        {
            get { return (ICommand)GetValue(AutoNextProperty); }
            set { SetValue(AutoNextProperty, value); }
        }
    }
}
