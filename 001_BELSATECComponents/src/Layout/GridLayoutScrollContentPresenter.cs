using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BELSATEC.Core;

namespace BELSATEC.Components.Layout
{
    public class GridLayoutScrollContentPresenter : ContentPresenter, IScrollInfo, GridLayoutParent
    {
        /// <summary>
        /// Size representing infinite available space
        /// </summary>
        private static readonly Size /* READONLY */ Infinity = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

        private Size _Extent = Size.Empty;
        private Size _childExtentSize = new Size(0.0, 0.0);
        private GridLayoutChild _gridLayoutChild = null;
        private Size _Viewport;
        private Point _Offset;
        private Point _ComputedOffset;

        /// <summary>
        /// ScrollUnit scrolled with one call to LineDown, LineUp, LineLeft, LineRight
        /// </summary>
        private const double /* READONLY */ ScrollUnit = 16;

        /// <summary>
        /// WheelUnit scrolled with one notch of wheel.
        /// </summary>
        private const double /* READONLY */ WheelUnit = ScrollUnit * 3;

        /// <summary>
        /// Epsilon used for comparison.
        /// </summary>
        private const double Epsilon = 0.000001;

        /// <summary>
        /// MeasureOverride
        /// </summary>
        /// <param name="availableSize">Size availableSize</param>
        /// <returns>the desired size</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = new Size(0.0, 0.0);

            // Get the child's size.
            UIElement child =
                VisualTreeHelper.GetChildrenCount(this) == 1 ?
                VisualTreeHelper.GetChild(this, 0) as UIElement : null;
            if (null != child)
            {
                // An empty extent means the minimum size was invalidated. The child is then
                // measured unconstrained so it reports its natural size. Otherwise it is given at
                // least its previous desired size.
                Size childRequestSize = (this._Extent.IsEmpty) ? Infinity : new Size(
                    Math.Max(availableSize.Width, child.DesiredSize.Width),
                    Math.Max(availableSize.Height, child.DesiredSize.Height));

                child.Measure(childRequestSize);

                // The child's size plus the registered extent, capped at the available size. For
                // example, a 300-wide child with a 20 extent in 250 available gives 250.
                desiredSize = new Size(
                    Math.Min(child.DesiredSize.Width + _childExtentSize.Width, availableSize.Width),
                    Math.Min(child.DesiredSize.Height + _childExtentSize.Height, availableSize.Height));

                // Update viewport, extent, and offset information in one atomic operation.
                VerifyScrollData(
                    new Size(!double.IsPositiveInfinity(availableSize.Width) ? availableSize.Width : desiredSize.Width,
                             !double.IsPositiveInfinity(availableSize.Height) ? availableSize.Height : desiredSize.Height),
                    child.DesiredSize);
            }

            return desiredSize;
        }

        /// <summary>
        /// ArrangeOverride
        /// </summary>
        /// <param name="finalSize">Size finalSize</param>
        /// <returns>the final size</returns>
        protected override Size ArrangeOverride(Size finalSize) 
        {
            UIElement child = 
                VisualTreeHelper.GetChildrenCount(this) ==  1 ?
                VisualTreeHelper.GetChild(this, 0) as UIElement : null;
            if (null != child)
            {
                // Arrange reuses the stored extent with the final viewport, so offsets are
                // re-coerced after a resize.
                this.VerifyScrollData(finalSize, this._Extent);
                // Placing the child at negative offsets scrolls it. The child is never arranged
                // smaller than the viewport.
                child.Arrange(new Rect(-this._ComputedOffset.X, -this._ComputedOffset.Y,
                                       Math.Max(child.DesiredSize.Width, finalSize.Width),
                                       Math.Max(child.DesiredSize.Height, finalSize.Height)));
            }

            return finalSize; //Returns the final Arranged size
        }

        #region IScrollInfo Members

        /// <summary>
        /// Gets a value indicating whether horizontal scrolling is possible.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether vertical scrolling is possible.
        /// </summary>
        public bool CanVerticallyScroll
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the height of the extent.
        /// </summary>
        /// <value>units in Pixels</value>
        public double ExtentHeight
        {
            get { return this._Extent.Height; }
        }

        /// <summary>
        /// Gets the width of the extent.
        /// </summary>
        /// <value>units in Pixels</value>
        public double ExtentWidth
        {
            get { return this._Extent.Width; }
        }

        /// <summary>
        /// Gets a value indicating horizontal scroll offset
        /// </summary>
        /// <value>units in Pixels</value>
        public double HorizontalOffset
        {
            get { return this._ComputedOffset.X; }
        }

        /// <summary>
        /// Scroll content by one line to the bottom.
        /// </summary>
        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + ScrollUnit);
        }

        /// <summary>
        /// Scroll content by one line to the left.
        ///</summary>
        public void LineLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - ScrollUnit);
        }

        /// <summary>
        /// Scroll content by one line to the right.
        ///</summary>
        public void LineRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + ScrollUnit);
        }

        /// <summary>
        /// Scroll content by one line to the top.
        ///</summary>
        public void LineUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - ScrollUnit);
        }

        /// <summary>
        /// This is a Helper function used by MakeVisible to 
        /// Calculate the Scroll Offset required to Make the Child's Position (Px - Cx) Visible
        /// given P = Start , Length = Length of Viewport , Cx = Child Start, Cy = ChildEnd
        /// </summary>
        /// <param name="topView">float topView</param>
        /// <param name="bottomView">float bottomView</param>
        /// <param name="topChild">float topChild</param>
        /// <param name="bottomChild">float bottomChild</param>
        /// <returns>float</returns>
        private static double ComputeScrollOffsetWithMinimalScroll(
                double topView, double bottomView, double topChild, double bottomChild)
        {
            // Measured against the viewport's edges: the child starts above the top and ends above
            // the bottom.
            bool fOffTop = LessThan(topChild, topView) && LessThan(bottomChild, bottomView);
            bool fOffBottom = GreaterThan(bottomChild, bottomView) && GreaterThan(topChild, topView);
            // Compares the child's length with the viewport's length along one axis.
            bool fBiggerThanViewport = (bottomChild - topChild) > (bottomView - topView);

            // If the child is off the screen then we need to adjust the region.

            if (fOffTop && !fBiggerThanViewport)
            {
                return topChild;
            }

            // If the child is partially off the bottom and bigger than the viewport, align its top. 
            if (fOffBottom && fBiggerThanViewport)
            {
                return topChild;
            }

            // Already fully inside, or covering the viewport on both ends: no scroll is needed.
            if (!fOffTop && !fOffBottom)
            {
                return topView;
            }

            // Aligns the child's far edge with the viewport's far edge. For example, with a 100
            // view and a child ending at 250, the result is 150.
            return bottomChild - (bottomView - topView);
        }

        /// <summary>
        /// MakeVisible finds the portion that is close to making child visible and scroll it.
        /// </summary>
        /// <param name="visual">Visual visual</param>
        /// <param name="rectangle">Rect rectangle</param>
        /// <returns>Rect</returns>
        public Rect MakeVisible(UIElement visual, Rect rectangle)
        {
            // Only descendants can be brought into view. Anything else returns an empty rect and
            // leaves the offsets unchanged.
            if (rectangle.IsEmpty ||
                visual == null || (visual == this) || !this.IsAncestorOrSelfOf(visual))
            {
                return Rect.Empty;
            }

            /// Compute the Child's actual size (which could be transformed inside the viewport)
            Point uit = visual.TransformToVisual(this).Transform(new Point(rectangle.X, rectangle.Y));
            rectangle.X = uit.X;
            rectangle.Y = uit.Y;

            Rect viewRect = new Rect(this.HorizontalOffset,
                                     this.VerticalOffset,
                                     ViewportWidth,
                                     this.ViewportHeight);

            /// compute the visible portion of the child inside the viewport.
            rectangle.X += viewRect.X;
            rectangle.Y += viewRect.Y;

            /// Now compute the X, Y, that needs to be done to scroll.
            double x = ComputeScrollOffsetWithMinimalScroll(
                                     viewRect.Left,
                                     viewRect.Right,
                                     rectangle.Left,
                                     rectangle.Right);

            double y = ComputeScrollOffsetWithMinimalScroll(
                                     viewRect.Top,
                                     viewRect.Bottom,
                                     rectangle.Top,
                                     rectangle.Bottom);


            // SetHorizontalOffset and SetVerticalOffset ignore the request when scrolling on that
            // axis is disabled. The returned rect still assumes x and y.
            this.SetHorizontalOffset(x);
            this.SetVerticalOffset(y);

            viewRect.X = x;
            viewRect.Y = y;
            // Returns only the part of the rect left visible, back in viewport coordinates.
            rectangle.Intersect(viewRect);

            if (!rectangle.IsEmpty)
            {
                rectangle.X -= viewRect.X;
                rectangle.Y -= viewRect.Y;
            }

            return rectangle;
        }

        /// <summary>
        /// Scroll one notch of wheel to the bottom.
        /// </summary>
        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + WheelUnit);
        }

        /// <summary>
        /// Scroll one notch of wheel to the left.
        /// </summary>
        public void MouseWheelLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - WheelUnit);
        }

        /// <summary>
        /// Scroll one notch of wheel to the right.
        /// </summary>
        public void MouseWheelRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + WheelUnit);
        }

        /// <summary>
        /// Scroll one notch of wheel to the top.
        /// </summary>
        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - WheelUnit);
        }

        /// <summary>
        /// Scroll content down by one viewport height.
        /// </summary>
        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
        }

        /// <summary>
        /// Scroll content left by one viewport width.
        /// </summary>
        public void PageLeft()
        {
            this.SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth);
        }

        /// <summary>
        /// Scroll content right by one viewport width.
        /// </summary>
        public void PageRight()
        {
            this.SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth);
        }

        /// <summary>
        /// Scroll content up by one viewport height.
        /// </summary>
        public void PageUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
        }

        /// <summary>
        /// Gets or sets a ScrollViewer element that controls scrolling behavior
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Set Horizontal offset
        /// </summary>
        /// <param name="offset">double offset</param>
        public void SetHorizontalOffset(double offset)
        {
            if (this.CanHorizontallyScroll)
            {
                double checkedOffset = ValidateInputOffset(offset);
                if (!AreClose(_Offset.X, checkedOffset))
                {
                    // Stores the requested offset. Clamping to the extent is done later in
                    // arrange, through CoerceOffsets.
                    _Offset.X = checkedOffset;
                    InvalidateArrange();
                }
            }
        }

        /// <summary>
        /// Set vertical offset
        /// </summary>
        /// <param name="offset">double offset</param>
        public void SetVerticalOffset(double offset)
        {
            if (this.CanVerticallyScroll)
            {
                double validOffset = ValidateInputOffset(offset);
                if (!AreClose(_Offset.Y, validOffset))
                {
                    _Offset.Y = validOffset;
                    InvalidateArrange();
                }
            }

        }

        /// <summary>
        /// Gets a value indicating vertical scroll offset
        /// </summary>
        /// <value> units in Pixels </value>
        public double VerticalOffset
        {
            get { return this._ComputedOffset.Y; }
        }

        /// <summary>
        /// Gets a value that represents the height of the viewport.
        /// </summary>
        /// <value>value in units of Pixels.</value>
        public double ViewportHeight
        {
            get { return this._Viewport.Height; }
        }

        /// <summary>
        /// Gets a value that represents the width of the viewport.
        /// </summary>
        /// <value>value in units of Pixels.</value>
        public double ViewportWidth
        {
            get { return this._Viewport.Width; }
        }

        #endregion

        /// <summary>
        /// Make sure offset is within bounds
        /// </summary>
        /// <param name="offset">double offset</param>
        /// <param name="extent">double extent</param>
        /// <param name="viewport">double viewport</param>
        /// <returns>double</returns>
        internal static double CoerceOffset(double offset, double extent, double viewport)
        {
            // The upper bound is applied first, so an extent smaller than the viewport ends at
            // zero. For example, offset 50, extent 80 and viewport 100 gives 0.
            if (offset > extent - viewport) { offset = extent - viewport; }
            if (offset < 0) { offset = 0; }
            return offset;
        }

        /// <summary>
        /// Make sure the computedOffset are within bounds
        /// </summary>
        /// <returns>bool True if offset is unchanged</returns>
        private bool CoerceOffsets()
        {
            Point p = new Point(
               CoerceOffset(this._Offset.X, this._Extent.Width, this._Viewport.Width),
               CoerceOffset(this._Offset.Y, this._Extent.Height, this._Viewport.Height));

            // Returns true when the computed offset is unchanged, which matches how
            // VerifyScrollData uses the result.
            bool offsetUnchanged = AreClose(this._ComputedOffset, p);

            this._ComputedOffset = p;

            return offsetUnchanged;
        }

        /// <summary>
        /// Validate the offset as good doubles and insure that they are non-negative; 
        /// </summary>
        /// <param name="offset">the suggested offset</param>
        /// <returns>checked offset</returns>
        private static double ValidateInputOffset(double offset)
        {
            // NaN is rejected. Negative values clamp to 0, and the upper bound is applied later in
            // CoerceOffsets.
            if (double.IsNaN(offset)) { throw new ArgumentOutOfRangeException("offset"); }
            return Math.Max(0, offset);
        }

        /// <summary>
        /// This method verifies the viewport, extent, and offset data.  If any of the data is changed
        /// its INVALID. TO maintain atomicity, we change all data at once.
        /// </summary>
        protected void VerifyScrollData(Size viewport, Size extent)
        {
            // Test to see if any of the data is valid.  If anything is new, we invalidate everything.
            bool fValid = viewport == this._Viewport;
            // Size equality is exact here, so any measurable change notifies the ScrollOwner.
            fValid &= (extent == this._Extent);
            // Start setting values that we can using in CoerceOffsets
            this._Viewport = viewport;
            this._Extent = extent;

            // offset data is valid only if viewport and exten are valid
            // coerce offsets returns true if all offsets are clean
            fValid &= CoerceOffsets();

            if (!fValid && this.ScrollOwner != null)
            {
                this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        #region GridLayoutParent methods

        public void InvalidateMinSize(UIElement child)
        {
            // Clearing the extent makes the next measure give the child infinite space.
            this._Extent = Size.Empty;
            InvalidateMeasure();
        }

        public bool AreColumnsFrozen
        {
            get { return false; }
            set { }
        }
        public bool AreRowsFrozen
        {
            get { return false; }
            set { }
        }

        public void RegisterElementSizePolicy(UIElement child, GridLayoutLength width, GridLayoutLength height, Size extent)
        {
            (this._gridLayoutChild ?? (this._gridLayoutChild = GridLayoutChild.Create(this)))
                .UpdateElementPolicy(width, height, new Size(0.0, 0.0));
            // A new extent changes the desired size, so it asks for a new measure.
            if (this._childExtentSize != extent)
            {
                this._childExtentSize = extent;
                InvalidateMeasure();
            }
        }

        public void ClearElementPolicy(UIElement child)
        {
            InvalidateMinSize(child);
            if (this._gridLayoutChild != null)
            {
                this._gridLayoutChild.ClearElementPolicy();
                // The outer link is dropped, so a later registration looks up the ancestor again.
                this._gridLayoutChild = null;
            }
        }

        private int _deferredLoadedElements = 0;
        public void DeferredLoadingElement(bool isDeferred)
        {
            // A count that reaches zero or below triggers a re-measure. It is not clamped, so
            // unmatched calls can leave it negative.
            if ((this._deferredLoadedElements += (isDeferred) ? 1 : -1) <= 0)
            {
                InvalidateMeasure();
            }

            (this._gridLayoutChild ?? (this._gridLayoutChild = GridLayoutChild.Create(this)))
                .DeferredLoadingElement(isDeferred);
        }

        public void OnDeferredElementLoaded()
        {
            // OnDeferredElementLoaded decrements, like DeferredLoadingElement(false).
            if ((this._deferredLoadedElements -= 1) <= 0)
            {
                InvalidateMeasure();
            }

            (this._gridLayoutChild ?? (this._gridLayoutChild = GridLayoutChild.Create(this)))
                .OnDeferredElementLoaded();
        }
        #endregion

        /// <summary>
        /// AreClose - Returns whether or not the magnitudes of two doubles are within
        /// epsilon of each other.
        /// </summary>
        /// <param name="x">double x</param>
        /// <param name="y">double y</param>
        /// <returns>bool</returns>        
        private static bool AreClose(double x, double y)
        {
            // Compares magnitudes, so 5 and -5 count as close.
            return (Math.Abs(Math.Abs(x) - Math.Abs(y)) < Epsilon);
        }

        /// <summary>
        /// AreClose - Returns whether or not two points are equals. We say two points are equals
        /// if both X and Y are within epsilon of each other.
        /// </summary>
        /// <param name="p1">first point.</param>
        /// <param name="p2">second point</param>
        /// <returns>bool</returns>
        private static bool AreClose(Point p1, Point p2)
        {
            return (AreClose(p1.X, p2.X) && AreClose(p1.Y, p2.Y));
        }

        /// <summary>
        /// GreaterThan - Returns whether or not x is greater than y by more than epsilon.
        /// </summary>
        /// <param name="x">double x</param>
        /// <param name="y">double y</param>
        /// <returns>bool</returns>
        private static bool GreaterThan(double x, double y)
        {
            return x > y + Epsilon;
        }

        /// <summary>
        /// LessThan - Returns whether or not x is less than y by more than epsilon.
        /// </summary>
        /// <param name="x">double x</param>
        /// <param name="y">double y</param>
        /// <returns>bool</returns>
        private static bool LessThan(double x, double y)
        {
            return x < y - Epsilon;
        }
    }
}
