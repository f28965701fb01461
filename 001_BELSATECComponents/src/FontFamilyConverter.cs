/*
 * Turns a bound value into a FontFamily, preferring an entry stored under that value in
 * PredefinedFontFamilies and otherwise building one from the value's text.
 */
namespace BELSATEC.Components
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;

	/// <summary>
	/// Content set in XAML goes into PredefinedFontFamilies, so families can be declared inside the
	/// converter.
	/// </summary>
	[ContentPropertyAttribute("PredefinedFontFamilies")]
    public class FontFamilyConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (PredefinedFontFamilies.Contains(value))
            {
                return PredefinedFontFamilies[value];
            }

            // Example: "Arial" with no entry under that key yields a new FontFamily built from
            // "Arial".
            return new FontFamily(value.ToString());
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private ResourceDictionary _backingPredefinedFontFamilies;

        public ResourceDictionary PredefinedFontFamilies
        {
            get
            {
                // Created empty on first access, so lookups work when no families were declared.
                return _backingPredefinedFontFamilies
                    ?? (_backingPredefinedFontFamilies = new ResourceDictionary());
            }
        }

    }
}
