/*
 * Extends EditBased with a numeric range, a step size and a change flag. Each is a stored property
 * written through CheckForPropertyChange, and Slider derives from this class.
 */
using System.ComponentModel;


namespace BELSATEC.ViewModels
{
    public class SpinEdit : EditBased
    {
        #region Property names

        public const string MinimumPropertyName = "Minimum";
        public const string MaximumPropertyName = "Maximum";
        public const string IncrementPropertyName = "Increment";
        public const string HasOnChangePropertyName = "HasOnChange";

        #endregion

        #region Backing fields

        /// <summary>
        /// Minimum and Maximum both start at 0, so a new instance has a zero-width range until both
        /// are set. Nothing here orders them or checks them against each other.
        /// </summary>
        private double _backingMinimum;
        private double _backingMaximum;
        /// <summary>
        /// Increment is an int while the bounds are doubles. Its initializer gives 1, the value the
        /// DefaultValue attribute declares, and no check here rejects zero or negative steps.
        /// </summary>
        private int _backingIncrement = 1;  // Default
        private bool _backingHasOnChange;

        #endregion

        #region Properties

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

        [DefaultValue(1)]
        public int Increment
        {
            get { return _backingIncrement; }
            set
            {
                CheckForPropertyChange(IncrementPropertyName,
                    ref _backingIncrement, value);
            }
        }

        public bool HasOnChange
        {
            get { return _backingHasOnChange; }
            set
            {
                CheckForPropertyChange(HasOnChangePropertyName,
                    ref _backingHasOnChange, value);
            }
        } 

        #endregion
    }
}
