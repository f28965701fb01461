/*
 * Passes values through toward the target and formats them with the converter parameter on the way
 * back.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace BELSATEC.Components
{
    public class StringFormatBackConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = parameter as string;
            if (value != null && !String.IsNullOrEmpty(str))
            {
                try
                {
                    // A parameter with a brace is used whole, as in {0:N2}; otherwise it is
                    // wrapped, so N2 becomes {0:N2}. A bad format falls through and returns the
                    // value unchanged.
                    if (str.Contains("{"))
                        return String.Format(culture, str, value);
                    else return String.Format(culture, "{0:" + str + "}", value);
                }
                catch (FormatException) { }
            }
            return value;
        }
    }
}
