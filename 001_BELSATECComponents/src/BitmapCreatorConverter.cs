/*
 * One-way converter that snapshots a UI element into a bitmap and wraps it in a new Image, so a
 * binding shows a static picture of the element instead of the live element; converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BELSATEC.Components
{
    /// <summary>
    ///  Makes it so that the source of the returned value is a rasterized version of value.
    /// </summary>
    public class BitmapCreatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UIElement element = value as UIElement;
            if (element == null)
            {
                // Any value that is not a UIElement, including null, is rejected.
                throw new ArgumentException("value");
            }
            // A zero translation renders the element at its own origin, as it looks at the moment
            // of conversion; later changes to the element are not reflected.
            return new Image
            {
                Source = new WriteableBitmap(element, new TranslateTransform())
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
