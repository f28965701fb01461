/*
 * Hosts one content element, measures it at its full natural size, and shows only part of it. It
 * asks for the content's width but only MinimumVisibleRowCount rows of RowHeight in height.
 * Content taller than the arranged height is clipped. Measure works out the hidden vertical extent
 * and hands it to a GridLayoutChild made on first need. Arrange publishes viewport and scrollable
 * width through dependency properties with private setters. Changing the row count or row height
 * re-runs measure, and changing ExtentWidth re-runs arrange so that ScrollableWidth follows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BELSATEC.Components.Layout;

namespace BELSATEC.Components.Table
{
    public class TableScrollContentPresenter : ContentPresenter
    {
        public const string MinimumVisibleRowCountPropertyName = "MinimumVisibleRowCount";
        public static readonly DependencyProperty MinimumVisibleRowCountProperty = DependencyProperty.Register(MinimumVisibleRowCountPropertyName, typeof(int), typeof(TableScrollContentPresenter), new PropertyMetadata(0, OnMinimumVisibleRowCountChanged));

        public const string RowHeightPropertyName = "RowHeight";
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register(RowHeightPropertyName, typeof(double), typeof(TableScrollContentPresenter), new PropertyMetadata((double)0, OnRowHeightChanged));

        public const string ViewportWidthPropertyName = "ViewportWidth";
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register(ViewportWidthPropertyName, typeof(double), typeof(TableScrollContentPresenter), new PropertyMetadata((double)0));

        public const string ViewportHeightPropertyName = "ViewportHeight";
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register(ViewportHeightPropertyName, typeof(double), typeof(TableScrollContentPresenter), new PropertyMetadata((double)0));

        public const string ExtentWidthPropertyName = "ExtentWidth";
        public static readonly DependencyProperty ExtentWidthProperty = DependencyProperty.Register(ExtentWidthPropertyName, typeof(double), typeof(TableScrollContentPresenter), new PropertyMetadata((double)0, OnExtentWidthChanged));

        public const string ScrollableWidthPropertyName = "ScrollableWidth";
        public static readonly DependencyProperty ScrollableWidthProperty = DependencyProperty.Register(ScrollableWidthPropertyName, typeof(double), typeof(TableScrollContentPresenter), new PropertyMetadata((double)0));

        /// <summary>
        /// Unbounded measure size, so the child reports its full natural size.
        /// </summary>
        static readonly Size Infinity = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

        /// <summary>
        /// Last extent handed on; comparing against it calls UpdateElementPolicy only when the
        /// extent changes, and starting at 0x0 means a zero extent is never passed on.
        /// </summary>
        private Size _extent = new Size(0, 0);

        private GridLayoutChild _gridLayoutChild;

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = new Size(0, 0);
            // Only a presenter with exactly one visual child measures it; otherwise it asks for
            // 0x0.
            var child = VisualTreeHelper.GetChildrenCount(this) == 1 ? VisualTreeHelper.GetChild(this, 0) as UIElement : null;
            if (child != null)
            {
                child.Measure(Infinity);
                Size extent;
                var childSize = child.DesiredSize;
                // Requested height is just the minimum rows. Example: 5 rows of 20 asks for 100,
                // and the parent may give more.
                size = new Size(childSize.Width, this.MinimumVisibleRowCount * this.RowHeight);
                // The vertical extent is the content height beyond the requested rows and one
                // further row. Example: content 500 high, RowHeight 20, 5 rows gives 500 - 20 -
                // 100 = 380; Math.Max keeps short content at 0.
                extent = new Size(this.ExtentWidth, Math.Max(0, child.DesiredSize.Height - this.RowHeight - size.Height));
                if (_extent != extent)
                {
                    // The GridLayoutChild is made on the first extent change and reused after;
                    // both lengths are passed as Auto.
                    _extent = extent;
                    (_gridLayoutChild ?? (_gridLayoutChild = GridLayoutChild.Create(this))).UpdateElementPolicy(GridLayoutLength.Auto, GridLayoutLength.Auto, _extent);
                }
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var child = VisualTreeHelper.GetChildrenCount(this) == 1 ? VisualTreeHelper.GetChild(this, 0) as UIElement : null;
            if (child != null)
            {
                // Content taller than the given height is clipped to the arranged rectangle
                // instead of drawing past it.
                if (finalSize.Height < child.DesiredSize.Height)
                    child.Clip = new RectangleGeometry { Rect = new Rect(0, 0, finalSize.Width, finalSize.Height) };
                else
                    child.Clip = null;
                // The child gets the final size, not its desired size.
                child.Arrange(new Rect(new Point(0, 0), finalSize));
                this.ViewportWidth = finalSize.Width - child.DesiredSize.Width;
                this.ViewportHeight = finalSize.Height;
                // Example: ExtentWidth 800 and ViewportWidth 300 give 500; the result never drops
                // below 0.
                this.ScrollableWidth = Math.Max(0, this.ExtentWidth - this.ViewportWidth);
            }
            return finalSize;
        }

        /// <summary>
        /// ScrollableWidth depends on ExtentWidth but is computed only in ArrangeOverride, hence
        /// the arrange invalidation.
        /// </summary>
        void ExtentWidthChanged(double extentWidth)
        {
            InvalidateArrange();
        }

        public int MinimumVisibleRowCount
        {
            get { return (int)GetValue(MinimumVisibleRowCountProperty); }
            private set { SetValue(MinimumVisibleRowCountProperty, value); }
        }

        /// <summary>
        /// Row count and row height both feed the requested height and the extent, so either change
        /// needs a new measure.
        /// </summary>
        static void OnMinimumVisibleRowCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TableScrollContentPresenter).InvalidateMeasure();
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            private set { SetValue(RowHeightProperty, value); }
        }

        static void OnRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TableScrollContentPresenter).InvalidateMeasure(); ;
        }

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            private set { SetValue(ViewportWidthProperty, value); }
        }

        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            private set { SetValue(ViewportHeightProperty, value); }
        }

        public double ExtentWidth
        {
            get { return (double)GetValue(ExtentWidthProperty); }
            private set { SetValue(ExtentWidthProperty, value); }
        }

        static void OnExtentWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TableScrollContentPresenter).ExtentWidthChanged((double)e.NewValue);
        }

        public double ScrollableWidth
        {
            get { return (double)GetValue(ScrollableWidthProperty); }
            private set { SetValue(ScrollableWidthProperty, value); }
        }
    }
}
