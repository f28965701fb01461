/*
 * Returns the bound value unchanged in both directions, for bindings that require a converter but
 * no change.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BELSATEC.Components
{
    public class IdentityConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
