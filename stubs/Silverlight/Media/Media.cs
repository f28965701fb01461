// Stand-in for Silverlight's System.Windows.Media types (Brush, Color, FontFamily, VisualTreeHelper), Storyboard and Stroke.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }

    [ContentProperty("Color")]
    public sealed class SolidColorBrush : Brush
    {
        /// <summary>
        /// Only the type and Color are here: Silverlight's Brush members such as Opacity, Transform
        /// and RelativeTransform do not exist in this stub.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    [TypeConverter(typeof(TextConverter<Color>))]
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        // "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" or a color name such as "Red".
        public static Color Parse(string text)
        {
            string s = text.Trim();

            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = s.Substring(1);

                if (hex.Length == 3 || hex.Length == 4)
                {
                    hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
                }

                uint value;

                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    value |= hex.Length == 6 ? 0xFF000000 : 0;
                    return FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
                }
            }
            else
            {
                System.Drawing.Color known = System.Drawing.Color.FromName(s);

                if (known.IsKnownColor)
                {
                    return FromArgb(known.A, known.R, known.G, known.B);
                }
            }

            throw new FormatException(string.Format("'{0}' is not a color.", text));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    [TypeConverter(typeof(TextConverter<FontFamily>))]
    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }

        public override bool Equals(object o)
        {
            FontFamily other = o as FontFamily;
            return other != null && other.Source == Source;
        }

        public override int GetHashCode()
        {
            return Source != null ? Source.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return Source;
        }
    }

    /// <summary>
    /// Visual children: a panel's children, a control's template root, a content control's
    /// (or presenter's) content, a border's child, generated items; a popup has none.
    /// </summary>
    public static partial class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element != null ? element.VisualParent : null;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element != null ? element.VisualChildCount : 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement element = reference as UIElement;

            if (element == null || childIndex < 0 || childIndex >= element.VisualChildCount)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }

            return element.GetVisualChild(childIndex);
        }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Only the type exists in this stub; none of Silverlight's Storyboard members (Begin, Stop,
    /// Pause, Children) are here, so nothing can be animated.
    /// </summary>
    public sealed class Storyboard : DependencyObject
    {
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Only the type exists; Silverlight's Stroke carries StylusPoints and DrawingAttributes, which
    /// this stub lacks.
    /// </summary>
    public sealed class Stroke : DependencyObject
    {
    }
}
