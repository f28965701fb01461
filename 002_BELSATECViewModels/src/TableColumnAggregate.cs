namespace BELSATEC.ViewModels
{
    /// <summary>
    /// Footer aggregate for a column: a label text together with its value, both kept as display
    /// strings.
    /// </summary>
    public class TableColumnAggregate : ViewModel
    {
        #region Text

        /// <summary>
        /// The <see cref="Text" /> property's name.
        /// </summary>
        public const string TextPropertyName = "Text";

        private string _backingText = null;

        /// <summary>
        /// Gets or sets the Text property and raises a property change notification if the value changed.
        /// </summary>
        public string Text
        {
            get
            {
                return _backingText;
            }

            set
            {
                CheckForPropertyChange(TextPropertyName, ref _backingText, value);
            }
        }
        #endregion

        #region Value

        public const string ValuePropertyName = "Value";
        private string _backingValue = null;
        public string Value
        {
            get
            {
                return _backingValue;
            }

            set
            {
                CheckForPropertyChange(ValuePropertyName, ref _backingValue, value);
            }
        }

        #endregion
    }
}
