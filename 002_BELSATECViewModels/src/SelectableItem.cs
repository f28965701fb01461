/*
 * One option of a selector: a display text, a string value and a ViewModel held as Selector, each
 * set through CheckForPropertyChange.
 */
namespace BELSATEC.ViewModels
{
    public class SelectableItem : ViewModel
    {
        #region Property names

        public const string SelectorPropertyName = "Selector";
        public const string ValuePropertyName = "Value";
        public const string TextPropertyName = "Text";

        #endregion

        /// <summary>
        /// Selector is typed ViewModel, not a specific selector class, so any view model can be
        /// assigned. All three fields start null.
        /// </summary>
        private ViewModel _backingSelector;
        private string _backingValue;
        private string _backingText;

        public ViewModel Selector
        {
            get { return _backingSelector; }
            set
            {
                CheckForPropertyChange(SelectorPropertyName, ref _backingSelector, value);
            }
        }

        public string Value
        {
            get { return _backingValue; }
            set
            {
                CheckForPropertyChange(ValuePropertyName, ref _backingValue, value);
            }
        }

        public string Text
        {
            get { return _backingText; }
            set
            {
                CheckForPropertyChange(TextPropertyName, ref _backingText, value);
            }
        }

    }
}
