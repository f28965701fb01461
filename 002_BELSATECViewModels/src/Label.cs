/*
 * Holds a label's text and its justification as bindable properties, each set through
 * CheckForPropertyChange with its property-name constant.
 */
using System.ComponentModel;


namespace BELSATEC.ViewModels
{
    public class Label : ViewModel
    {
        #region Property names

        public const string TextPropertyName = "Text";
        public const string JustifyPropertyName = "Justify";

        #endregion

        #region Backing fields

        /// <summary>
        /// Text is typed object, so any value, not only a string, can be stored.
        /// </summary>
        private object _backingText;
        /// <summary>
        /// The initializer is what sets Left; the DefaultValue attribute below only declares it, so
        /// the two must agree.
        /// </summary>
        private Justification _backingJustify = Justification.Left; // DefaultValue 

        #endregion

        #region Properties

        public object Text
        {
            get { return _backingText; }
            set
            {
                CheckForPropertyChange(TextPropertyName,
                    ref _backingText, value);
                
            }
        }

        [DefaultValue(Justification.Left)]
        public Justification Justify
        {
            get { return _backingJustify; }
            set
            {
                CheckForPropertyChange(JustifyPropertyName,
                    ref _backingJustify, value);
            }
        }
        
        #endregion

        #region Methods



        #endregion

    }
}
