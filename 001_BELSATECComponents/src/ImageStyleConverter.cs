/*
 * Builds an ImageBrush from a string image path. ConvertToAbsoluteUri resolves the path before it
 * becomes a relative-or-absolute Uri for a BitmapImage. A null value throws ArgumentNullException,
 * a non-string value fails the cast, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace BELSATEC.Components
{
    public class ImageStyleConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return new System.Windows.Media.ImageBrush 
            { 
                ImageSource = new BitmapImage
                (new Uri(ViewModels.Image.ConvertToAbsoluteUri((string)value), UriKind.RelativeOrAbsolute)) 
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
