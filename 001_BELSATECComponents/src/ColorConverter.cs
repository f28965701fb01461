/*
 * Converts a color name or string into a Color or a Brush for bindings, giving precedence to a
 * dictionary of named colors. The constructor fills that dictionary with lower-case system color
 * names, and more entries can be added as XAML content because PredefinedColors is the content
 * property. Convert lower-cases the input and looks it up, then returns the color as is or builds
 * a brush, parsing unmatched input as XAML brush content. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace BELSATEC.Components
{
    [ContentProperty("PredefinedColors")]
    public class ColorConverter : IValueConverter
    {
        private ResourceDictionary _backingPredefinedColors;

        public ColorConverter()
        {
            // System colors
            PredefinedColors.Add("window", SystemColors.WindowColor);
            PredefinedColors.Add("windowtext", SystemColors.WindowTextColor);
            PredefinedColors.Add("buttonface", SystemColors.ControlColor);
            PredefinedColors.Add("buttontext", SystemColors.ControlTextColor);
            PredefinedColors.Add("highlight", SystemColors.HighlightColor);
            PredefinedColors.Add("highlighttext", SystemColors.HighlightTextColor);
            PredefinedColors.Add("infobackground", SystemColors.InfoColor);
            PredefinedColors.Add("infotext", SystemColors.InfoTextColor);
            PredefinedColors.Add("graytext", SystemColors.GrayTextColor);
            PredefinedColors.Add("appworkspace", SystemColors.AppWorkspaceColor);
            PredefinedColors.Add("background", SystemColors.WindowFrameColor);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            object predefinedColor = null;
            // Lookup is case-insensitive only because the input is lower-cased; dictionary keys
            // containing upper-case letters never match.
            string name = value.ToString().ToLower();
            if (PredefinedColors.Contains(name))
            {
                predefinedColor = PredefinedColors[name];
            }

            // Targets such as object also take this branch, since a Color is assignable to them.
            if (targetType.IsAssignableFrom(typeof(Color)))
            {
                // Assume that the requested type is a color.
                if (predefinedColor == null)
                {
                    // An unmatched value is returned unchanged, not parsed, so it must already be
                    // something the target accepts.
                    return value;
                }

                return predefinedColor;
            }
            else if (targetType.IsAssignableFrom(typeof(Brush)))
            {
                // Assume that the string is valid XAML
                try
                {
                    // A named color becomes a SolidColorBrush; otherwise the original value, not
                    // the lower-cased name, is placed inside a Brush element and handed to the
                    // XAML parser.
                    return (predefinedColor != null) ? new SolidColorBrush((Color)predefinedColor) :
                        System.Windows.Markup.XamlReader.Load(string.Format("<Brush xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>{0}</Brush>", value));
                }
                catch (XamlParseException)
                {
                    // Unparseable input yields null instead of an exception; other exception types
                    // still propagate.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public ResourceDictionary PredefinedColors
        {
            get
            {
                // Created on first access, which happens in the constructor's first Add.
                return _backingPredefinedColors ?? (_backingPredefinedColors = new ResourceDictionary());
            }
        }
    }
}
