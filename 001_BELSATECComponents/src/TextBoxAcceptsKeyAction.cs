/*
 * Makes a TextBox insert a tab or carriage return for the configured key instead of letting the
 * key do its usual job, such as moving focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BELSATEC.Components
{
    public class TextBoxAcceptsKeyAction : TriggerAction<TextBox>
    {
        private const string Tab = "\t";
        private const string Enter = "\r";

        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(Key), typeof(TextBoxAcceptsKeyAction), null);

        public const string KeyPropertyName = "Key";


        public Key Key
        {
            get
            {
                return (Key)GetValue(KeyProperty);
            }
            set
            {
                SetValue(KeyProperty, value);
            }
        }

        protected override void Invoke(object parameter)
        {
            var e = parameter as KeyEventArgs;
            // Only the configured key with no modifier is taken, so Shift+Tab or Ctrl+Enter keep
            // their normal behaviour.
            if (e != null && e.Key == Key && Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (Key)
                {
                    case Key.Tab:
                        // Assigning SelectedText replaces any selection with the character, and
                        // Handled stops the key being processed further.
                        AssociatedObject.SelectedText = Tab;
                        e.Handled = true;
                        break;
                    case Key.Enter:
                        AssociatedObject.SelectedText = Enter;
                        e.Handled = true;
                        break;
                    default: return;
                }
            }
        }
    }
}
