/*
 * Turns a bound font size into a double for a FontSize binding. A value found as a key in
 * PredefinedFontSizes returns the stored entry as it is. A string ending in "pt" is read as points
 * and scaled to pixels, and any other string is parsed as pixels. Every other value yields 11.0,
 * and conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BELSATEC.Components
{
    [ContentProperty("PredefinedFontSizes")]
    public class FontSizeConverter : IValueConverter
    {
        #region Constants/Statics
        /// <summary>
        /// Pixels per point at 96 pixels and 72 points per inch; for example "12pt" gives 12 × 96 /
        /// 72 = 16.0, while "12" gives 12.0.
        /// </summary>
        private const double Pt2Px = 96.0 / 72.0;
        #endregion
        #region Fields
        private ResourceDictionary _backingPredefinedFontSizes;
        #endregion
        #region Properties
        public ResourceDictionary PredefinedFontSizes
        {
            get
            {
                // Created on first access, so XAML content added through the ContentProperty
                // attribute always has a dictionary to go into.
                return _backingPredefinedFontSizes ??
                    (_backingPredefinedFontSizes = new ResourceDictionary());
            }
        }
        #endregion
        #region Methods
        public object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The lookup runs before any parsing, so a key such as "12pt" placed in the dictionary
            // wins over the points arithmetic.
            if (PredefinedFontSizes.Contains(value))
            {
                return PredefinedFontSizes[value];
            }

            double d = 11.0;

            var str = value as string;
            if (str != null)
            {
                if (str.EndsWith("pt"))
                {
                    d = System.Convert.ToDouble(str.Substring(0, str.Length - 2)) * FontSizeConverter.Pt2Px;
                }
                else
                {
                    d = System.Convert.ToDouble(str);
                }
            }

            return d;
        }

        public object ConvertBack(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
