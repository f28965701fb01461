/*
 * Moves keyboard focus between the radio buttons inside a panel when arrow keys are pressed, and
 * with IsExclusiveSelection set also moves the checked state along with focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BELSATEC.Core;
using System.Linq;
using System;

namespace BELSATEC.Components
{
    public class RadioGroupKeyboardNavigation : TriggerAction<Panel>
    {
        public static readonly DependencyProperty IsExclusiveSelectionProperty = DependencyProperty.Register("IsExclusiveSelection", typeof(bool), typeof(RadioGroupKeyboardNavigation), new PropertyMetadata(false));

        public const string IsExclusiveSelectionPropertyName = "IsExclusiveSelection";

        protected override void Invoke(object parameter)
        {
            var current = FocusManager.GetFocusedElement() as RadioButton;
            if (current is RadioButton)
            {
                // Order comes from WalkVisuals over the panel; Up and Left step to the previous
                // button in this list, Down and Right to the next.
                var radios = AssociatedObject.WalkVisuals().OfType<RadioButton>().ToList();
                var e = parameter as KeyEventArgs;
                var direction = 0;
                switch (e.Key)
                {
                    case Key.Up:
                    case Key.Left:
                        direction--;
                        break;
                    case Key.Down:
                    case Key.Right:
                        direction++;
                        break;
                    // Any other key returns without touching Handled, so it keeps its normal
                    // handling.
                    default: return;
                }
                var currentIndex = radios.IndexOf(current);
                var targetIndex = currentIndex + direction;
                // Read from the button being left, before focus moves: the target is checked only
                // if the one losing focus was checked.
                bool checkTarget = radios[currentIndex].IsChecked ?? false;

                // No wrapping: at either end of the list the key is left unhandled and focus stays
                // where it is.
                if (0 <= targetIndex && targetIndex < radios.Count)
                {
                    radios[targetIndex].Focus();
                    if (checkTarget && IsExclusiveSelection)
                    {
                        radios[targetIndex].IsChecked = true;
                    }
                    e.Handled = true;
                }
            }
        }

        public bool IsExclusiveSelection
        {
            get
            {
                return (bool)GetValue(IsExclusiveSelectionProperty);
            }
            set
            {
                SetValue(IsExclusiveSelectionProperty, value);
            }
        }
    }
}
