/*
 * Extends Selector with radio-group settings: three flags, an Orientation from the
 * System.Windows.Controls enumeration and a group name. Each is a stored value set through
 * CheckForPropertyChange with its matching name constant, and no property here depends on another.
 */
using System.ComponentModel;
using System.Windows.Controls;


namespace BELSATEC.ViewModels
{
    /// <summary>
    /// Radio group options. Orientation starts at Vertical, the value its DefaultValue attribute
    /// declares, so a layout that leaves it out gets it.
    /// </summary>
    public class RadioGroup : Selector
    {
        #region Property names

        public const string IsNullablePropertyName = "IsNullable";
        public const string IsQueryablePropertyName = "IsQueryable";
        public const string HasOnChangePropertyName = "HasOnChange";
        public const string OrientationPropertyName = "Orientation";
        public const string GroupNamePropertyName = "GroupName";


        #endregion

        #region Backing fields

        /// <summary>
        /// The three flags start false and are only stored here.
        /// </summary>
        private bool _backingIsNullable;
        private bool _backingIsQueryable;
        private bool _backingHasOnChange;
        /// <summary>
        /// Without this initializer the field would hold Orientation.Horizontal, the enumeration's
        /// zero value, and would disagree with the declared default.
        /// </summary>
        private Orientation _backingOrientation = Orientation.Vertical;
        /// <summary>
        /// GroupName starts null; it is a plain string, and this class does not check it for
        /// uniqueness.
        /// </summary>
        private string _backingGroupName;

        #endregion

        #region Properties

        public bool IsNullable
        {
            get { return _backingIsNullable; }
            set
            {
                CheckForPropertyChange(IsNullablePropertyName,
                    ref _backingIsNullable, value);
            }
        }

        public bool IsQueryable
        {
            get { return _backingIsQueryable; }
            set
            {
                CheckForPropertyChange(IsQueryablePropertyName,
                    ref _backingIsQueryable, value);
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

        [DefaultValue(Orientation.Vertical)]
        public Orientation Orientation
        {
            get { return _backingOrientation; }
            set
            {
                CheckForPropertyChange(OrientationPropertyName,
                    ref _backingOrientation, value);
            }
        }

        public string GroupName
        {
            get { return _backingGroupName; }
            set
            {
                CheckForPropertyChange(GroupNamePropertyName,
                    ref _backingGroupName, value);
            }
        } 

        #endregion
    }
}
