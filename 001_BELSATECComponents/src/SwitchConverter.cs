using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Controls;
namespace BELSATEC.Components
{
    /// <summary>
    /// Switch converter that converts value into another value of a given type
    /// based on a string that describes with what value to replace source value.
    /// The converter parameter holds pairs of source and result values separated by '|',
    /// followed by a default value that is used when no pair matches:
    /// {source value}/{result value}|{source value}/{result value}|{default value}
    /// Results are converted into the target type (enum, bool, double, int or string).
    /// 
    /// Example of results definitions:
    /// Mouse/Visible|Mobile/Collapsed|Visible - if the source value is 'Mouse', Visible is used.
    /// If it is 'Mobile', Collapsed is used. For any other value, Visible is used.
    /// </summary>
    public class SwitchConverter : IValueConverter
    {
        /// <summary>
        /// Parsed rules are cached per parameter string, so each distinct parameter is parsed and
        /// its results converted only once per converter instance. The cached results are converted
        /// to the target type of the first call that uses that parameter.
        /// </summary>
        private Dictionary<string, Tuple<object, Dictionary<string, object>>> _values = new Dictionary<string, Tuple<object, Dictionary<string, object>>>();

        /// <summary>
        /// Each repetition captures one pair: group 1 holds the sources and group 2 the results,
        /// collected as captures in order. Group 3 takes whatever follows the last pair as the
        /// default. For "Mouse/Visible|Mobile/Collapsed|Visible" this gives pairs Mouse and Mobile
        /// and the default "Visible".
        /// </summary>
        private static readonly Regex SwitchRegex = new Regex(@"^(?:([^/]*)/([^|]*)\|?)+(.*)$");

        /// <summary>
        /// Converts source value by applying switching rules described in ConverterParameter.
        /// </summary>
        /// <param name="value">Value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string converterParameter = parameter as string;
            if (converterParameter == null)
                throw new ArgumentException("parameter");
            Tuple<object, Dictionary<string, object>> valuesMap;
            // When the parameter does not match the pattern, nothing is cached and the same
            // parameter is parsed again on every call.
            if (!_values.TryGetValue(converterParameter, out valuesMap))
            {
                Match m = SwitchRegex.Match(converterParameter);
                if (m.Success)
                {
                    //initialize additional values
                    Dictionary<string, object> valueLookup = new Dictionary<string, object>();
                    // Two pairs with the same source value make Dictionary.Add throw, and the
                    // parameter is then never cached.
                    for (int i = 0; i < m.Groups[1].Captures.Count; i++)
                        valueLookup.Add(m.Groups[1].Captures[i].Value, ConvertTo(m.Groups[2].Captures[i].Value, targetType));

                    //save everything in local hash to increase speed of multiple conversions
                    _values.Add(converterParameter, valuesMap = new Tuple<object, Dictionary<string, object>>(ConvertTo(m.Groups[3].Value, targetType), valueLookup));
                }
            }
            object convertedValue = null;
            if (valuesMap != null)
            {
                // A null source is looked up as the empty string, so a pair with an empty source
                // such as "/Collapsed" can match null.
                string sourceValue = value != null ? value.ToString() : String.Empty;
                if (!valuesMap.Item2.TryGetValue(sourceValue, out convertedValue))
                    convertedValue = valuesMap.Item1;
            }
            // When the pattern did not match, null is returned and the binding uses the target's
            // default value.
            return convertedValue;
        }

        private object ConvertTo(string value, Type targetType)
        {
            // Enum names are matched without regard to case. An unknown name or a malformed number
            // makes the conversion throw while the rules are being built.
            if (targetType.IsEnum)
                return Enum.Parse(targetType, value, true);
            if (targetType == typeof(bool))
                return System.Convert.ToBoolean(value);
            if (targetType == typeof(double))
                return System.Convert.ToDouble(value);
            if (targetType == typeof(int))
                return System.Convert.ToInt32(value);
            // Any other target type, such as object or Visibility as string, receives the raw
            // text.
            return value;
        }

        /// <summary>
        /// This convertion method is not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
