/*
 * Accepts a string or an existing Image wherever an Image is expected. A string becomes a new
 * Image with that string as its Uri, finished with EndInit, and an Image is returned unchanged.
 * Other inputs go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BELSATEC.ViewModels
{
    public class ImageTypeConverter : TypeConverter
    {
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(String))
            {
                return true;
            }

            // IsAssignableFrom also accepts subclasses of Image.
            if (typeof(Image).IsAssignableFrom(sourceType))
            {
                return true;
            }

            // The base TypeConverter also accepts an InstanceDescriptor.
            return base.CanConvertFrom(context, sourceType);
        }

        public override Object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, Object value)
        {
            String stringValue = value as String;
            if (stringValue != null)
            {
                Image image = new Image();
                image.Uri = stringValue;
                // The Uri is set before EndInit so the image is completed with its address in
                // place.
                image.EndInit();

                return image;
            }

            Image imageValue = value as Image;
            if (imageValue != null)
            {
                return imageValue;
            }

            // For inputs it cannot handle, the base ConvertFrom throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
