// Stand-in for the members of Silverlight's Size and Rect that layout code calls, and for RectangleGeometry, GeneralTransform and Cursors.
using System;

namespace System.Windows
{
    public partial struct Size
    {
        // Silverlight's empty size: negative infinite width and height.
        public static Size Empty
        {
            get { return new Size { Width = double.NegativeInfinity, Height = double.NegativeInfinity }; }
        }

        public bool IsEmpty
        {
            get { return Width < 0; }
        }

        public static bool operator ==(Size size1, Size size2)
        {
            return size1.Width == size2.Width && size1.Height == size2.Height;
        }

        public static bool operator !=(Size size1, Size size2)
        {
            return !(size1 == size2);
        }

        public override bool Equals(object o)
        {
            return o is Size && this == (Size)o;
        }

        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode();
        }
    }

    public partial struct Rect
    {
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public Rect(Point point1, Point point2) : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point1.X - point2.X), Math.Abs(point1.Y - point2.Y))
        {
        }

        public static Rect Empty
        {
            get { return new Rect { X = double.PositiveInfinity, Y = double.PositiveInfinity, Width = double.NegativeInfinity, Height = double.NegativeInfinity }; }
        }

        public bool IsEmpty
        {
            get { return Width < 0; }
        }

        public double Left
        {
            get { return X; }
        }

        public double Top
        {
            get { return Y; }
        }

        public double Right
        {
            get { return IsEmpty ? double.NegativeInfinity : X + Width; }
        }

        public double Bottom
        {
            get { return IsEmpty ? double.NegativeInfinity : Y + Height; }
        }

        /// <summary>
        /// Becomes the overlap of both rectangles, or Empty when they do not overlap.
        /// </summary>
        public void Intersect(Rect rect)
        {
            double left = Math.Max(Left, rect.Left), top = Math.Max(Top, rect.Top);
            double right = Math.Min(Right, rect.Right), bottom = Math.Min(Bottom, rect.Bottom);

            this = IsEmpty || rect.IsEmpty || right < left || bottom < top ? Empty : new Rect(left, top, right - left, bottom - top);
        }
    }
}

namespace System.Windows.Media
{
    public abstract class Geometry : DependencyObject
    {
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    /// <summary>
    /// The move from one element's arranged position to another's.
    /// </summary>
    public class GeneralTransform
    {
        readonly Point _offset;

        internal GeneralTransform(Point offset)
        {
            _offset = offset;
        }

        /// <summary>
        /// Only adds an offset; unlike the GeneralTransform that Silverlight returns, rotation,
        /// scale and other render transforms are not applied, and Inverse, TransformBounds and
        /// TryTransform are absent.
        /// </summary>
        public Point Transform(Point point)
        {
            return new Point(point.X + _offset.X, point.Y + _offset.Y);
        }
    }
}
