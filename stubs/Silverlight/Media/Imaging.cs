// Stand-in for Silverlight's images: ImageSource, BitmapImage, WriteableBitmap, ImageBrush, transforms and the Image element.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    /// <summary>
    /// Image types here hold only data: markup text becomes a BitmapImage through the converter,
    /// and no image is loaded or drawn.
    /// </summary>
    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : DependencyObject
    {
    }

    // An image source written in markup is the address of a bitmap.
    internal sealed class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return new BitmapImage(new Uri((string)value, UriKind.RelativeOrAbsolute));
        }
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class Transform : DependencyObject
    {
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// Nothing is fetched or decoded, so PixelWidth and PixelHeight stay 0, unlike Silverlight,
        /// which sets them once the image opens.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : string.Empty;
        }
    }

    /// <summary>
    /// A bitmap of premultiplied ARGB pixels, one int each, row by row.
    /// </summary>
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        // Nothing is drawn here, so a snapshot of an element is a blank bitmap of its size.
        public WriteableBitmap(UIElement element, Transform transform) : this((int)element.RenderSize.Width, (int)element.RenderSize.Height)
        {
        }

        public int[] Pixels { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "bitmap {0}x{1}", PixelWidth, PixelHeight);
        }
    }
}

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
