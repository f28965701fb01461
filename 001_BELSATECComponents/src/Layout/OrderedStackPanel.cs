/*
 * Stacks its children in the order of their attached Index. A chosen number of leading and
 * trailing children are pinned to the panel's two ends, and the run between them is moved by
 * HorizontalOffset or VerticalOffset. MeasureOverride measures every child along the stacking axis
 * and stores the full content size. It asks only for the pinned lengths, or for the first
 * MinimumVisibleChildCount lengths, and publishes the overflow as ExtentWidth and ExtentHeight for
 * a scroller to bind. ArrangeOverride then reads that stored size and the Index sort, places the
 * pinned groups, shifts the rest by the offset, and hides or clips whatever falls outside the gap
 * between the groups.
 */
using BELSATEC.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELSATEC.Components.Layout
{
    public class OrderedStackPanel : Panel
    {
        #region OrderedStackPanel DependencyProperties

        /// <summary>
        /// Sets the stacking axis; each length sum, offset and clip below reads Width or Height
        /// according to it.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                "Orientation",
                typeof(Orientation),
                typeof(OrderedStackPanel),
                new PropertyMetadata(Orientation.Vertical));
        public const string OrientationPropertyName = "Orientation";

        /// <summary>
        /// When above zero, the length the panel asks for is the sum of this many first children in
        /// Index order, in place of the pinned-children formula.
        /// </summary>
        public static readonly DependencyProperty MinimumVisibleChildCountProperty =
            DependencyProperty.Register(
                "MinimumVisibleChildCount",
                typeof(int),
                typeof(OrderedStackPanel),
                new PropertyMetadata(
                    0,
                    MinimumVisibleChildCountChanged));
        public const string MinimumVisibleChildCountPropertyName = "MinimumVisibleChildCount";

        /// <summary>
        /// Number of children, counted from the lowest Index, that are arranged at the leading edge
        /// without offset or clip.
        /// </summary>
        public static readonly DependencyProperty StartFrozenChildCountProperty =
            DependencyProperty.Register(
                "StartFrozenChildCount",
                typeof(int),
                typeof(OrderedStackPanel),
                new PropertyMetadata(
                    0,
                    StartFrozenChildCountChanged));
        public const string StartFrozenChildCountPropertyName = "StartFrozenChildCount";

        /// <summary>
        /// Number of children, counted from the highest Index, pinned to the trailing edge;
        /// ArrangeOverride pins them only when the content is longer than the panel.
        /// </summary>
        public static readonly DependencyProperty EndFrozenChildCountProperty =
            DependencyProperty.Register(
                "EndFrozenChildCount",
                typeof(int),
                typeof(OrderedStackPanel),
                new PropertyMetadata(
                    0,
                    EndFrozenChildCountChanged));
        public const string EndFrozenChildCountPropertyName = "EndFrozenChildCount";

        /// <summary>
        /// Distance the scrolling children are moved back along the x axis; changing it re-runs
        /// arrange only, since measure does not read it.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(
                "HorizontalOffset",
                typeof(double),
                typeof(OrderedStackPanel),
                new PropertyMetadata(
                    0d,
                    HorizontalOffsetChanged));
        public const string HorizontalOffsetPropertyName = "HorizontalOffset";

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(
                "VerticalOffset",
                typeof(double),
                typeof(OrderedStackPanel),
                new PropertyMetadata(
                    0d,
                    VerticalOffsetChanged));
        public const string VerticalOffsetPropertyName = "VerticalOffset";

        /// <summary>
        /// Output, not input: MeasureOverride writes here how much wider the content is than the
        /// panel asked to be, which is the scrollable range; it has no change callback.
        /// </summary>
        public static readonly DependencyProperty ExtentWidthProperty =
            DependencyProperty.Register(
                "ExtentWidth",
                typeof(double),
                typeof(OrderedStackPanel),
                new PropertyMetadata(0d));
        public const string ExtentWidthPropertyName = "ExtentWidth";

        public static readonly DependencyProperty ExtentHeightProperty =
            DependencyProperty.Register(
                "ExtentHeight",
                typeof(double),
                typeof(OrderedStackPanel),
                new PropertyMetadata(0d));
        public const string ExtentHeightPropertyName = "ExtentHeight";

        #endregion

        #region OrderedStackPanel attached DependencyProperties

        /// <summary>
        /// Attached sort key for the panel's children; the default -1 sorts unindexed children
        /// before any with a zero or positive Index, and because OrderBy is stable, equal keys keep
        /// their order in Children.
        /// </summary>
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.RegisterAttached(
                "Index",
                typeof(int),
                typeof(OrderedStackPanel),
                new PropertyMetadata(-1, OnIndexPropertyChanged));
        public const string IndexPropertyName = "Index";

        #endregion

        #region OrderedStackPanel fields

        /// <summary>
        /// Cached sort of Children by Index; it is reset when an Index changes and at each measure,
        /// which adding or removing children calls for.
        /// </summary>
        private UIElement[] _orderedChildren;

        /// <summary>
        /// Full unclipped content size from the last measure: the sum of lengths along the axis and
        /// the largest cross size; ArrangeOverride uses it to tell whether anything overflows.
        /// </summary>
        private Size _desiredSize;

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            var isHorizontal = Orientation == Orientation.Horizontal;
            var panelSize = new Size(0, 0);
            _desiredSize = new Size(0, 0);
            _orderedChildren = null;

            // Children get unlimited length along the stacking axis so each reports its whole
            // natural length, and the available cross size so their content can size to the panel.
            var childSize = new Size(
                isHorizontal ? double.PositiveInfinity : availableSize.Width,
                !isHorizontal ? double.PositiveInfinity : availableSize.Height);

            // Measure children
            foreach (var child in Children)
            {
                child.Measure(childSize);
                // Example: a vertical panel with children of 50x20, 60x30 and 70x40 ends with
                // _desiredSize 70x90, the widths maxed and the heights summed.
                _desiredSize.Width = isHorizontal
                    ? _desiredSize.Width + child.DesiredSize.Width
                    : Math.Max(_desiredSize.Width, child.DesiredSize.Width);
                _desiredSize.Height = !isHorizontal
                    ? _desiredSize.Height + child.DesiredSize.Height
                    : Math.Max(_desiredSize.Height, child.DesiredSize.Height);
                // Along the stacking axis panelSize stays 0 here, so without any count set the
                // panel asks for no length at all; across the axis it takes the widest child.
                panelSize.Width = isHorizontal ? panelSize.Width : _desiredSize.Width;
                panelSize.Height = !isHorizontal ? panelSize.Height : _desiredSize.Height;
            }

            // Calculate PanelSize
            if (MinimumVisibleChildCount > 0
                || StartFrozenChildCount > 0
                || EndFrozenChildCount > 0)
            {
                if (_orderedChildren == null)
                    _orderedChildren = Children.OrderBy(e => GetIndex(e)).ToArray();

                var panelLength = 0d;

                // With the children above in Index order 20, 30, 40 tall, StartFrozenChildCount 1
                // and EndFrozenChildCount 1, the requested height is 10 + 20 + 40 = 70.
                if (MinimumVisibleChildCount == 0)
                {
                    // One extra child must be visible always to make it possible to scroll through panel
                    panelLength = 10 +
                      _orderedChildren.Take(StartFrozenChildCount).Sum(c =>
                          isHorizontal
                              ? c.DesiredSize.Width
                              : c.DesiredSize.Height) +
                      _orderedChildren.Reverse().Take(EndFrozenChildCount).Sum(c =>
                          isHorizontal
                              ? c.DesiredSize.Width
                              : c.DesiredSize.Height);
                }
                else
                {
                    // Counts from the first ordered child, so leading pinned children are part of
                    // this sum; MinimumVisibleChildCount 2 on the same children requests 20 + 30 =
                    // 50.
                    panelLength = _orderedChildren.Take(MinimumVisibleChildCount).Sum(c =>
                        isHorizontal
                            ? c.DesiredSize.Width
                            : c.DesiredSize.Height);
                }

                panelSize.Width = isHorizontal ? panelLength : panelSize.Width;
                panelSize.Height = !isHorizontal ? panelLength : panelSize.Height;
            }

            // Extent is the overflow, not the content length: 90 tall content with a 50 request
            // gives ExtentHeight 40 and ExtentWidth 0; it goes negative if the request exceeds the
            // content.
            ExtentWidth = _desiredSize.Width - panelSize.Width;
            ExtentHeight = _desiredSize.Height - panelSize.Height;

            return panelSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Define variables
            var isHorizontal = Orientation == Orientation.Horizontal;
            // How far content overflows each axis, clamped at 0; these only decide whether
            // trailing children are pinned, and the offset properties are not limited by them
            // here.
            var maxHorizontalOffset = Math.Max(0, _desiredSize.Width - finalSize.Width);
            var maxVerticalOffset = Math.Max(0, _desiredSize.Height - finalSize.Height);

            // An Index change clears the cache and invalidates arrange without a measure, so the
            // sort can be missing here.
            if (_orderedChildren == null)
                _orderedChildren = Children.OrderBy(e => GetIndex(e)).ToArray();

            var elementX = 0d;
            var elementY = 0d;
            // Leading pinned children go from the origin in Index order, ignore the offset, and
            // span the full cross size; clearing Clip drops any clip set while the child was in
            // the scrolling run.
            for (var i = 0; i < StartFrozenChildCount && i < _orderedChildren.Length; i++)
            {
                var rect = new Rect(
                    elementX,
                    elementY,
                    isHorizontal ? _orderedChildren[i].DesiredSize.Width : finalSize.Width,
                    !isHorizontal ? _orderedChildren[i].DesiredSize.Height : finalSize.Height);
                _orderedChildren[i].Clip = null;
                _orderedChildren[i].Arrange(rect);

                elementX = isHorizontal ? elementX + rect.Width : 0;
                elementY = !isHorizontal ? elementY + rect.Height : 0;
            }

            var panelRight = finalSize.Width;
            var panelBottom = finalSize.Height;
            // When content fits along the axis no children are pinned at the end, so the last
            // children follow the others in the normal flow; the count is capped at the number of
            // children.
            var endFrozenChildCount = Math.Min(_orderedChildren.Length, isHorizontal
                ? maxHorizontalOffset == 0 ? 0 : EndFrozenChildCount
                : maxVerticalOffset == 0 ? 0 : EndFrozenChildCount);

            // Walks back from the last child, moving the far edge inward by each length, so after
            // the loop panelRight or panelBottom marks where the trailing group starts and where
            // the scrolling window ends.
            for (var i = _orderedChildren.Length - 1;
                i >= _orderedChildren.Length - endFrozenChildCount;
                i--)
            {
                panelRight = isHorizontal
                    ? panelRight - _orderedChildren[i].DesiredSize.Width
                    : 0;
                panelBottom = !isHorizontal
                    ? panelBottom - _orderedChildren[i].DesiredSize.Height
                    : 0;
                var rect = new Rect(
                    panelRight,
                    panelBottom,
                    isHorizontal ? _orderedChildren[i].DesiredSize.Width : finalSize.Width,
                    !isHorizontal ? _orderedChildren[i].DesiredSize.Height : finalSize.Height);
                _orderedChildren[i].Clip = null;
                _orderedChildren[i].Arrange(rect);
            }

            // The scrolling window runs from the end of the leading group to panelRight or
            // panelBottom; these bounds are taken before the offset is applied.
            var scrollableLeft = elementX;
            var scrollableTop = elementY;
            // Example: leading children 100 wide and HorizontalOffset 30 put the first scrolling
            // child at x = 70, partly under the leading group.
            elementX -= HorizontalOffset;
            elementY -= VerticalOffset;

            for (var i = StartFrozenChildCount;
                i < _orderedChildren.Length - endFrozenChildCount;
                i++)
            {
                var rect = new Rect(
                    elementX,
                    elementY,
                    isHorizontal ? _orderedChildren[i].DesiredSize.Width : finalSize.Width,
                    !isHorizontal ? _orderedChildren[i].DesiredSize.Height : finalSize.Height);

                // A child lying wholly before the window, or starting at or past its end, is
                // arranged with zero size at its position, which hides it while still giving it an
                // arrange call.
                if (isHorizontal && (scrollableLeft > rect.Right || elementX >= panelRight)
                    || !isHorizontal && (scrollableTop > rect.Bottom || elementY >= panelBottom))
                {
                    _orderedChildren[i].Clip = null;
                    _orderedChildren[i].Arrange(new Rect(elementX, elementY, 0, 0));
                }
                else
                {
                    // A child crossing either window edge is arranged at full size and clipped to
                    // the part inside the window.
                    if (isHorizontal && (
                        elementX < scrollableLeft || panelRight < rect.Right)
                        || !isHorizontal && (
                        elementY < scrollableTop || panelBottom < rect.Bottom))
                    {
                        // The clip is in the child's own coordinates: with the window from 100 to
                        // 200, a child at x 80 and 50 wide gets Rect(20, 0, 30, height), cutting
                        // 20 from its start and nothing from its end.
                        _orderedChildren[i].Clip = new RectangleGeometry
                        {
                            Rect = new Rect(
                                Math.Max(0, scrollableLeft - elementX),
                                Math.Max(0, scrollableTop - elementY),
                                isHorizontal
                                    ? rect.Width - Math.Max(0, scrollableLeft - elementX) - Math.Max(0, rect.Right - panelRight)
                                    : rect.Width,
                                !isHorizontal
                                    ? rect.Height - Math.Max(0, scrollableTop - elementY) - Math.Max(0, rect.Bottom - panelBottom)
                                    : rect.Height)
                        };
                    }
                    else
                    {
                        _orderedChildren[i].Clip = null;
                    }

                    _orderedChildren[i].Arrange(rect);
                }

                elementX = isHorizontal ? elementX + rect.Width : 0;
                elementY = !isHorizontal ? elementY + rect.Height : 0;
            }

            // The panel always takes the whole final size it was given, whatever it asked for in
            // measure.
            return finalSize;
        }

        #region OrderedStackPanel properties

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public int MinimumVisibleChildCount
        {
            get { return (int)GetValue(MinimumVisibleChildCountProperty); }
            set { SetValue(MinimumVisibleChildCountProperty, value); }
        }

        /// <summary>
        /// Any count change alters the length the panel asks for, so a new measure is needed, and
        /// that measure also rebuilds the Index sort.
        /// </summary>
        private static void MinimumVisibleChildCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderedStackPanel).InvalidateMeasure();
        }

        public int StartFrozenChildCount
        {
            get { return (int)GetValue(StartFrozenChildCountProperty); }
            set { SetValue(StartFrozenChildCountProperty, value); }
        }

        private static void StartFrozenChildCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderedStackPanel).InvalidateMeasure();
        }

        public int EndFrozenChildCount
        {
            get { return (int)GetValue(EndFrozenChildCountProperty); }
            set { SetValue(EndFrozenChildCountProperty, value); }
        }

        private static void EndFrozenChildCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderedStackPanel).InvalidateMeasure();
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        private static void HorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderedStackPanel).InvalidateArrange();
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        private static void VerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OrderedStackPanel).InvalidateArrange();
        }

        public double ExtentWidth
        {
            get { return (double)GetValue(ExtentWidthProperty); }
            set { SetValue(ExtentWidthProperty, value); }
        }

        public double ExtentHeight
        {
            get { return (double)GetValue(ExtentHeightProperty); }
            set { SetValue(ExtentHeightProperty, value); }
        }

        #endregion

        #region OrderedStackPanel attached properties

        public static int GetIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(IndexProperty);
        }
        public static void SetIndex(DependencyObject obj, int value)
        {
            obj.SetValue(IndexProperty, value);
        }

        /// <summary>
        /// Runs when Index is set on any element; it walks up through d.GetAncestors() to the
        /// nearest OrderedStackPanel, remembering the last element passed on the way, and stops
        /// there.
        /// </summary>
        private static void OnIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DependencyObject childElement = null;
            foreach (var element in d.GetAncestors())
            {
                var orderedStackPanel = element as OrderedStackPanel;
                if (orderedStackPanel != null)
                {
                    // The remembered element is the one met just before the panel in that walk, so
                    // an Index set on a nested element is copied to it, and the panel sorts by
                    // this copy.
                    if (childElement != null)
                        OrderedStackPanel.SetIndex(childElement, (int)e.NewValue);
                    // Dropping the cache makes the next ArrangeOverride sort again with the new
                    // Index.
                    orderedStackPanel._orderedChildren = null;
                    orderedStackPanel.InvalidateArrange();
                    break;
                }
                else
                {
                    childElement = element;
                }
            }
        }

        #endregion
    }
}
