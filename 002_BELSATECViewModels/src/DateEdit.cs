/*
 * An Edit with date-specific strings DbDate, Format and Century, each set through
 * CheckForPropertyChange under its name constant.
 */
using System.ComponentModel;
using BELSATEC.ViewModels.ServerActions;

namespace BELSATEC.ViewModels
{
    public class DateEdit : Edit
    {
        public const string DbDatePropertyName = "DbDate";
        string _backingDbDate;
        public string DbDate
        {
            get { return _backingDbDate; }
            set { CheckForPropertyChange(DbDatePropertyName, ref _backingDbDate, value); }
        }

        public const string FormatPropertyName = "Format";
        string _backingFormat;
        public string Format
        {
            get { return _backingFormat; }
            set { CheckForPropertyChange(FormatPropertyName, ref _backingFormat, value); }
        }

        public const string CenturyPropertyName = "Century";
        [DefaultValue("R")]
        public string Century
        {
            get { return _backingCentury; }
            set { CheckForPropertyChange(CenturyPropertyName, ref _backingCentury, value); }
        }

        /// <summary>
        /// Initialised to "R" so the field matches the DefaultValue declared on Century; DbDate and
        /// Format start null.
        /// </summary>
        string _backingCentury = "R";
    }
}
