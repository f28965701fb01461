/*
 * Keeps a TextBox's text a valid integer and syncs it both ways with the Value dependency
 * property. While IsEnabled is true, TextChanged parses each edit, reverts ones that do not parse
 * and pushes good ones into Value; changes to Value are written back as text unless they came from
 * typing or the focused box already shows that number. Filtering is switched on and off by hooking
 * and unhooking the TextChanged and LostFocus handlers, and the first Unloaded switches it off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Input;
using System;
using System.Globalization;
using System.Reactive.Linq;

namespace BELSATEC.Components
{
    public class TextBoxNumericFilter : Behavior<TextBox>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int)
            , typeof(TextBoxNumericFilter), new PropertyMetadata(0, OnValuePropertyChanged));

        public const string ValuePropertyName = "Value";

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBoxNumericFilter).ValueChanged((int)e.NewValue);
        }

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TextBoxNumericFilter), new PropertyMetadata(false, OnIsEnabledPropertyChanged));

        public const string IsEnabledPropertyName = "IsEnabled";

        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }
            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBoxNumericFilter).IsEnabledChanged((bool)e.NewValue);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Shows the current Value at once, whether or not filtering is enabled.
            SetValue(Value.ToString());
            // Take(1) ends this subscription after the first Unloaded; filtering then stays off
            // until IsEnabled is set true again.
            Observable.FromEventPattern(AssociatedObject, "Unloaded").Take(1).Subscribe(_ =>
                {
                    IsEnabled = false;
                });
            if (IsEnabled)
                Enable();
        }

        private string _previousValue;

        /// <summary>
        /// Set while TextBox_TextChanged pushes a parsed number into Value, so ValueChanged does
        /// not rewrite the text being typed.
        /// </summary>
        private bool _preventTextChange;

        private void IsEnabledChanged(bool isEnabled)
        {
            if (AssociatedObject != null)
            {
                if (isEnabled)
                {
                    // Enable is queued on the dispatcher rather than run now, while Disable runs
                    // at once.
                    AssociatedObject.Dispatcher.BeginInvoke(() => Enable());
                }
                else
                {
                    Disable();
                }
            }
        }

        private void Enable()
        {
            _previousValue = AssociatedObject.Text;
            // SetValue re-adds the handler whenever IsEnabled is true, even before this runs, so it
            // is removed first to be added once.
            AssociatedObject.TextChanged -= TextBox_TextChanged;
            AssociatedObject.TextChanged += TextBox_TextChanged;
            AssociatedObject.LostFocus += TextBox_LostFocus;
        }

        private void Disable()
        {
            AssociatedObject.LostFocus -= TextBox_LostFocus;
            AssociatedObject.TextChanged -= TextBox_TextChanged;
        }

        /// <summary>
        /// TextChanged is unhooked around the write so text set from code is not parsed back into
        /// Value.
        /// </summary>
        private void SetValue(string value)
        {
            if (IsEnabled) AssociatedObject.TextChanged -= TextBox_TextChanged;
            AssociatedObject.Text = value.ToString();
            if (IsEnabled) AssociatedObject.TextChanged += TextBox_TextChanged;
        }

        private void ValueChanged(int value)
        {
            if (AssociatedObject != null)
            {
                if (!_preventTextChange)
                {
                    if (!PreventTextOverrite(value))
                        SetValue(value.ToString());
                }
            }
        }

        private bool PreventTextOverrite(int value)
        {
            // Text is kept only while the box has focus; otherwise Value always overwrites it in
            // its plain form.
            if (FocusManager.GetFocusedElement() != AssociatedObject) return false;
            // An empty box or a lone sign stands for 0 while typing, so a Value of 0 must not
            // replace it.
            if (value == 0)
            {
                if (AssociatedObject.Text.Length == 0 ||
                    (AssociatedObject.Text.Length == 1 && (AssociatedObject.Text[0] == '-' || AssociatedObject.Text[0] == '+')))
                    return true;
            }
            int v;
            if (!int.TryParse(AssociatedObject.Text, NumberStyles.Number, null, out v))
                return false;
            // Text that already parses to the same number is left as typed, for example 007 while
            // Value is 7.
            return (v == value);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = AssociatedObject.Text;
            int v = 0;
            // Empty text or a lone sign passes with v = 0.
            if (text.Length != 0 && !(text.Length == 1 && (text[0] == '-' || text[0] == '+')))
            {
                if (!int.TryParse(text, NumberStyles.Number, null, out v))
                {
                    int start = AssociatedObject.SelectionStart;
                    int length = AssociatedObject.SelectionLength;
                    SetValue(_previousValue);
                    // Restores the last good text and puts the caret back: typing a into 12 with
                    // the caret at 2 leaves SelectionStart 3, the text returns to 12 and the caret
                    // to 2; with a selection the start is kept as it is.
                    AssociatedObject.SelectionStart = start - (length > 0 ? 0 : 1);
                    return;
                }
            }
            _previousValue = AssociatedObject.Text;
            _preventTextChange = true;
            Value = v;
            _preventTextChange = false;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Run on losing focus so text left as a sign, empty or 007 is rewritten from Value,
            // provided focus has already moved off the box.
            ValueChanged(Value);
        }
    }
}
