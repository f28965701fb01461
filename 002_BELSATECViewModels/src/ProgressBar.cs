/*
 * Holds a progress bar's value and range as three independent bindable properties, each written
 * through CheckForPropertyChange.
 */
namespace BELSATEC.ViewModels
{
    public class ProgressBar : ViewModel
    {
        #region Property names

        public const string ValuePropertyName = "Value";
        public const string MinimumPropertyName = "Minimum";
        public const string MaximumPropertyName = "Maximum";

        #endregion

        #region Backing fields

        /// <summary>
        /// Value is typed object, so it is not tied to the double range fields and may hold any
        /// type.
        /// </summary>
        private object _backingValue;
        /// <summary>
        /// Minimum and Maximum both start at 0 and are stored as given. This class neither orders
        /// them nor clamps Value to them.
        /// </summary>
        private double _backingMinimum;
        private double _backingMaximum;

        #endregion

        #region Properties

        public object Value
        {
            get { return _backingValue; }
            set
            {
                CheckForPropertyChange(ValuePropertyName,
                    ref _backingValue, value);
            }
        }

        public double Minimum
        {
            get { return _backingMinimum; }
            set
            {
                CheckForPropertyChange(MinimumPropertyName,
                    ref _backingMinimum, value);
            }
        }

        public double Maximum
        {
            get { return _backingMaximum; }
            set
            {
                CheckForPropertyChange(MaximumPropertyName,
                    ref _backingMaximum, value);
            }
        }
        
        #endregion

        #region Methods



        #endregion

    }
}
