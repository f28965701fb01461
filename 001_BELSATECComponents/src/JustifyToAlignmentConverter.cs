/*
 * Maps Justification to TextAlignment and back for Left, Center and Right. Any other value falls
 * back to Left in both directions, so a round trip keeps only those three. A null value fails the
 * unboxing cast.
 */
using BELSATEC.ViewModels;
using System;
using System.Windows.Data;
using System.Windows;

namespace BELSATEC.Components
{
    public class JustifyToAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var justification = (Justification)value;

            switch (justification)
            {
                case Justification.Left:
                    return TextAlignment.Left;
                case Justification.Center:
                    return TextAlignment.Center;
                case Justification.Right:
                    return TextAlignment.Right;
                default:
                    return TextAlignment.Left;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var alignment = (TextAlignment)value;

            switch (alignment)
            {
                case TextAlignment.Left:
                    return Justification.Left;
                case TextAlignment.Center:
                    return Justification.Center;
                case TextAlignment.Right:
                    return Justification.Right;
                default:
                    return Justification.Left;
            }
        }
    }
}
