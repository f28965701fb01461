// Stand-in for Silverlight's Image, ImageSource and BitmapImage: nothing is loaded or drawn, the source address is kept.
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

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

namespace System.Windows.Media
{
    // Text in markup or a bound string is a BitmapImage's address.
    [TypeConverter(typeof(TextConverter<BitmapImage>))]
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        internal static BitmapImage Parse(string text)
        {
            return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
        }
    }
}
