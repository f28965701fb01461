/*
 * Lays out children in a single row or column in which every child gets a slot of the same size,
 * with Spacing between neighbouring slots. The measure pass finds the common slot size and stores
 * it in ChildWidth and ChildHeight. Along the stacking axis that size comes from the first child
 * alone or from the largest of all children. The arrange pass reads those two properties to place
 * the slots one after another. Measure writes ChildWidth and ChildHeight, and their change
 * callbacks invalidate measure, so a changed slot size costs one more measure pass, which settles
 * once the values stop changing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BELSATEC.Components.Layout
{
    public class UniformStackPanel : Panel
    {
        public const string OrientationPropertyName = "Orientation";
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(OrientationPropertyName, typeof(Orientation), typeof(UniformStackPanel), new PropertyMetadata(Orientation.Vertical));

        public const string DistributionPropertyName = "Distribution";
        /// <summary>
        /// Only Distribution.First is tested; any other value sizes the slots from all children.
        /// </summary>
        public static readonly DependencyProperty DistributionProperty = DependencyProperty.Register(DistributionPropertyName, typeof(Distribution), typeof(UniformStackPanel), new PropertyMetadata(Distribution.First));

        public const string SpacingPropertyName = "Spacing";
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(SpacingPropertyName, typeof(double), typeof(UniformStackPanel), new PropertyMetadata((double)0));

        public const string ChildWidthPropertyName = "ChildWidth";
        /// <summary>
        /// Rewritten by every measure pass, so a value set from outside lasts only until the next
        /// measure.
        /// </summary>
        public static readonly DependencyProperty ChildWidthProperty = DependencyProperty.Register(ChildWidthPropertyName, typeof(double), typeof(UniformStackPanel), new PropertyMetadata(Double.NaN, ChildWidthChanged));

        public const string ChildHeightPropertyName = "ChildHeight";
        public static readonly DependencyProperty ChildHeightProperty = DependencyProperty.Register(ChildHeightPropertyName, typeof(double), typeof(UniformStackPanel), new PropertyMetadata(Double.NaN, ChildHeightChanged));

        protected override Size MeasureOverride(Size availableSize)
        {
            var vertical = this.Orientation == Orientation.Vertical;
            var including = this.Distribution == Distribution.First;
            var maxWidth = (double)0;
            var maxHeight = (double)0;
            // Unbounded, so the first or every child reports its natural size.
            var childAvailableSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            var children = this.Children;
            if (children.Count > 0)
            {
                // With First, the first child's natural size fixes the slot length along the
                // stacking axis: a vertical panel caps the other children's available height at
                // it, a horizontal panel caps their width.
                if (including)
                {
                    var child = children[0];
                    child.Measure(childAvailableSize);
                    maxWidth = child.DesiredSize.Width;
                    maxHeight = child.DesiredSize.Height;
                    if (vertical)
                        childAvailableSize.Height = maxHeight;
                    else
                        childAvailableSize.Width = maxWidth;
                }

                // Starts at 1 when the first child was already measured above.
                for (int i = (including) ? 1 : 0; i < children.Count; ++i)
                {
                    var child = children[i];
                    child.Measure(childAvailableSize);
                    // With First, only the cross-axis size grows with later children. Example:
                    // vertical, first child 80x20, second wanting 120 wide gives ChildWidth 120
                    // and ChildHeight 20.
                    maxWidth = (vertical || !including) ? Math.Max(maxWidth, child.DesiredSize.Width) : maxWidth;
                    maxHeight = (!vertical || !including) ? Math.Max(maxHeight, child.DesiredSize.Height) : maxHeight;
                }
            }
            else
            {
                this.ChildWidth = 0;
                this.ChildHeight = 0;
            }
            // With no children both maxima are still 0, so the panel asks for 0x0.
            this.ChildWidth = maxWidth;
            this.ChildHeight = maxHeight;

            // Along the stacking axis the size is slots times count plus one Spacing per gap;
            // Math.Max keeps an empty panel from subtracting a Spacing. Example: vertical, 3
            // children, ChildHeight 20, Spacing 5 gives 3*20 + 2*5 = 70.
            return new Size((vertical) ? this.ChildWidth : this.ChildWidth * children.Count + this.Spacing * Math.Max(0, children.Count - 1), (!vertical) ? this.ChildHeight : this.ChildHeight * children.Count + this.Spacing * Math.Max(0, children.Count - 1));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var vertical = this.Orientation == Orientation.Vertical;
            // Each slot fills the panel across the stacking axis and takes the common slot length
            // along it, whatever a child's own desired size.
            var childSize = new Size((vertical) ? finalSize.Width : this.ChildWidth, (!vertical) ? finalSize.Height : this.ChildHeight);
            var offset = (double)0;
            var slotLength = (vertical) ? this.ChildHeight : this.ChildWidth;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                var child = this.Children[i];
                child.Arrange(new Rect(new Point((vertical) ? 0 : offset, (!vertical) ? 0 : offset), childSize));
                // Example: horizontal, ChildWidth 40, Spacing 8 places children at x = 0, 48 and
                // 96.
                offset += slotLength + this.Spacing;
            }

            return finalSize;
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Distribution Distribution
        {
            get { return (Distribution)GetValue(DistributionProperty); }
            set { SetValue(DistributionProperty, value); }
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        public double ChildWidth
        {
            get { return (double)GetValue(ChildWidthProperty); }
            set { SetValue(ChildWidthProperty, value); }
        }

        /// <summary>
        /// Also runs for the values MeasureOverride writes, which is what triggers the extra
        /// measure pass.
        /// </summary>
        static void ChildWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UniformStackPanel).InvalidateMeasure();
        }

        public double ChildHeight
        {
            get { return (double)GetValue(ChildHeightProperty); }
            set { SetValue(ChildHeightProperty, value); }
        }

        static void ChildHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UniformStackPanel).InvalidateMeasure();
        }
    }
}
