// Stand-in for Silverlight's layout value types (Thickness, GridLength, FontWeight, Point, Size, Rect) and enums.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows
{
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }

    public enum TextWrapping
    {
        Wrap = 2,
        NoWrap = 1
    }

    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2
    }

    /// <summary>
    /// This stub's Thickness has no == or != operators, unlike Silverlight's Thickness. Comparisons
    /// go through the default struct Equals.
    /// </summary>
    [TypeConverter(typeof(TextConverter<Thickness>))]
    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        // "4", "4,0" (left/right, top/bottom) or "1,2,3,4".
        public static Thickness Parse(string text)
        {
            double[] n = Numbers.Parse(text, 1, 2, 4);

            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    [TypeConverter(typeof(TextConverter<GridLength>))]
    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type) : this()
        {
            Value = type == GridUnitType.Auto ? 1.0 : value;
            GridUnitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }

        public double Value { get; private set; }

        public GridUnitType GridUnitType { get; private set; }

        public bool IsAuto
        {
            get { return GridUnitType == GridUnitType.Auto; }
        }

        public bool IsStar
        {
            get { return GridUnitType == GridUnitType.Star; }
        }

        public bool IsAbsolute
        {
            get { return GridUnitType == GridUnitType.Pixel; }
        }

        // "Auto", "*", "2*" or "40".
        public static GridLength Parse(string text)
        {
            string s = text.Trim();

            if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return Auto;
            }

            if (s.EndsWith("*", StringComparison.Ordinal))
            {
                return new GridLength(s.Length == 1 ? 1.0 : Numbers.Parse(s.Substring(0, s.Length - 1), 1)[0], GridUnitType.Star);
            }

            return new GridLength(Numbers.Parse(s, 1)[0]);
        }

        public override string ToString()
        {
            return IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    [TypeConverter(typeof(TextConverter<FontWeight>))]
    public struct FontWeight
    {
        internal FontWeight(int weight) : this()
        {
            Weight = weight;
        }

        internal int Weight { get; private set; }

        public static FontWeight Parse(string text)
        {
            PropertyInfo named = typeof(FontWeights).GetProperties().FirstOrDefault(p => string.Equals(p.Name, text.Trim(), StringComparison.OrdinalIgnoreCase));

            if (named == null)
            {
                throw new FormatException(string.Format("'{0}' is not a font weight.", text));
            }

            return (FontWeight)named.GetValue(null);
        }

        public static bool operator ==(FontWeight left, FontWeight right)
        {
            return left.Weight == right.Weight;
        }

        public static bool operator !=(FontWeight left, FontWeight right)
        {
            return left.Weight != right.Weight;
        }

        public override bool Equals(object obj)
        {
            return obj is FontWeight && ((FontWeight)obj).Weight == Weight;
        }

        public override int GetHashCode()
        {
            return Weight;
        }

        public override string ToString()
        {
            int weight = Weight;
            PropertyInfo named = typeof(FontWeights).GetProperties().FirstOrDefault(p => ((FontWeight)p.GetValue(null)).Weight == weight);

            return named != null ? named.Name : Weight.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Only Normal and Bold are defined, so FontWeight.Parse accepts, and ToString names, just
    /// these two. Silverlight's FontWeights also has Thin, Light, SemiBold, ExtraBold, Black and
    /// others.
    /// </summary>
    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight(400);

        public static FontWeight Bold => new FontWeight(700);
    }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public partial struct Size
    {
        /// <summary>
        /// This stub's Size accepts a negative width or height, where Silverlight's Size
        /// constructor throws an ArgumentException.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public partial struct Rect
    {
        /// <summary>
        /// This stub's Rect accepts a negative width or height, where Silverlight's Rect
        /// constructor throws an ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    static class Numbers
    {
        // Numbers separated by commas or spaces; the count must be one of those allowed.
        internal static double[] Parse(string text, params int[] counts)
        {
            double[] values = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

            if (!counts.Contains(values.Length))
            {
                throw new FormatException(string.Format("'{0}' does not hold {1} number(s).", text, string.Join(" or ", counts)));
            }

            return values;
        }
    }
}
