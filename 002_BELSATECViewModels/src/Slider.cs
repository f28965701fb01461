/*
 * A SpinEdit with an added Orientation, which is kept as a string rather than an enumeration.
 */
using System.ComponentModel;

namespace BELSATEC.ViewModels
{
    public class Slider : SpinEdit
    {
        #region Property names

        public const string OrientationPropertyName = "Orientation";

        #endregion

        #region Backing fields

        /// <summary>
        /// Starts at Horizontal to match the DefaultValue attribute; any string is accepted without
        /// validation.
        /// </summary>
        private string _backingOrientation = "Horizontal";  // Default value

        #endregion

        #region Properties

        [DefaultValue("Horizontal")]
        public string Orientation
        {
            get { return _backingOrientation; }
            set
            {
                CheckForPropertyChange(OrientationPropertyName,
                    ref _backingOrientation, value);
            }
        } 
        #endregion
    }
}
