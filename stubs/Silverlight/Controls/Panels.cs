// Stand-in for Silverlight's Panel, UIElementCollection, Grid (rows, columns), StackPanel and Border, with their layout.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        protected Panel()
        {
            Children = new UIElementCollection(this);
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElementCollection Children { get; private set; }

        internal override int VisualChildCount
        {
            get { return Children.Count; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return Children[index];
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Children; }
        }
    }

    /// <summary>
    /// A panel's children: adding makes the panel their parent, removing releases them.
    /// </summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            _owner.AddLogical(item);
            base.InsertItem(index, item);
            _owner.AddVisual(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            _owner.RemoveVisual(item);
            _owner.RemoveLogical(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return Measure(Children, availableSize, Orientation);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return Arrange(Children, finalSize, Orientation);
        }

        // Children one after the other, each unbounded along the orientation.
        internal static Size Measure(IEnumerable<UIElement> children, Size availableSize, Orientation orientation)
        {
            bool horizontal = orientation == Orientation.Horizontal;
            Size size = new Size();

            foreach (UIElement child in children)
            {
                child.Measure(horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity));
                size = horizontal ? new Size(size.Width + child.DesiredSize.Width, Math.Max(size.Height, child.DesiredSize.Height))
                    : new Size(Math.Max(size.Width, child.DesiredSize.Width), size.Height + child.DesiredSize.Height);
            }

            return size;
        }

        internal static Size Arrange(IEnumerable<UIElement> children, Size finalSize, Orientation orientation)
        {
            double offset = 0;

            foreach (UIElement child in children)
            {
                bool horizontal = orientation == Orientation.Horizontal;
                child.Arrange(horizontal ? new Rect(offset, 0, child.DesiredSize.Width, finalSize.Height) : new Rect(0, offset, finalSize.Width, child.DesiredSize.Height));
                offset += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
            }

            return finalSize;
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public RowDefinitionCollection RowDefinitions { get; private set; }

        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }

        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);

        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);

        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);

        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);

        public static int GetRowSpan(FrameworkElement element) => (int)element.GetValue(RowSpanProperty);

        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);

        public static int GetColumnSpan(FrameworkElement element) => (int)element.GetValue(ColumnSpanProperty);

        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);

        // Measured: each child in its cells (pixel sizes, else unbounded), Auto and Star tracks
        // as large as their largest single-track child.
        protected override Size MeasureOverride(Size availableSize)
        {
            GridLength[] columns = Tracks(ColumnDefinitions.Select(c => c.Width)), rows = Tracks(RowDefinitions.Select(r => r.Height));
            double[] widths = new double[columns.Length], heights = new double[rows.Length];

            foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
            {
                int column = Cell(child, ColumnProperty, columns), row = Cell(child, RowProperty, rows);
                int columnSpan = Span(child, column, ColumnSpanProperty, columns), rowSpan = Span(child, row, RowSpanProperty, rows);
                child.Measure(new Size(Sum(columns, column, columnSpan, availableSize.Width), Sum(rows, row, rowSpan, availableSize.Height)));
                Grow(widths, columns, column, columnSpan, child.DesiredSize.Width);
                Grow(heights, rows, row, rowSpan, child.DesiredSize.Height);
            }

            return new Size(widths.Sum(), heights.Sum());
        }

        // Pixel and Auto tracks keep their size, Star tracks share what is left by their weights.
        protected override Size ArrangeOverride(Size finalSize)
        {
            GridLength[] columns = Tracks(ColumnDefinitions.Select(c => c.Width)), rows = Tracks(RowDefinitions.Select(r => r.Height));
            double[] widths = Share(columns, Children, ColumnProperty, ColumnSpanProperty, finalSize.Width, c => c.DesiredSize.Width);
            double[] heights = Share(rows, Children, RowProperty, RowSpanProperty, finalSize.Height, c => c.DesiredSize.Height);

            foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
            {
                int column = Cell(child, ColumnProperty, columns), row = Cell(child, RowProperty, rows);
                child.Arrange(new Rect(widths.Take(column).Sum(), heights.Take(row).Sum(),
                    widths.Skip(column).Take(Span(child, column, ColumnSpanProperty, columns)).Sum(), heights.Skip(row).Take(Span(child, row, RowSpanProperty, rows)).Sum()));
            }

            return finalSize;
        }

        static GridLength[] Tracks(IEnumerable<GridLength> lengths)
        {
            GridLength[] tracks = lengths.ToArray();

            return tracks.Length > 0 ? tracks : new[] { new GridLength(1, GridUnitType.Star) };
        }

        static int Cell(FrameworkElement child, DependencyProperty property, GridLength[] tracks)
        {
            return Math.Max(0, Math.Min(tracks.Length - 1, (int)child.GetValue(property)));
        }

        static int Span(FrameworkElement child, int cell, DependencyProperty property, GridLength[] tracks)
        {
            return Math.Max(1, Math.Min(tracks.Length - cell, (int)child.GetValue(property)));
        }

        /// <summary>
        /// A child touching any Star track is measured with the whole available length, not the
        /// star share Silverlight would give it.
        /// </summary>
        static double Sum(GridLength[] tracks, int cell, int span, double available)
        {
            return tracks.Skip(cell).Take(span).All(t => t.GridUnitType == GridUnitType.Pixel) ? tracks.Skip(cell).Take(span).Sum(t => t.Value)
                : tracks.Skip(cell).Take(span).Any(t => t.GridUnitType == GridUnitType.Star) ? available : double.PositiveInfinity;
        }

        /// <summary>
        /// Only a single-track child, or one starting on a Pixel track, counts here, and a Pixel
        /// track adds its fixed value only when some child starts in it; Silverlight counts every
        /// Pixel track and spreads a spanning child's size over the tracks it covers.
        /// </summary>
        static void Grow(double[] sizes, GridLength[] tracks, int cell, int span, double desired)
        {
            if (tracks[cell].GridUnitType == GridUnitType.Pixel || span == 1)
            {
                sizes[cell] = Math.Max(sizes[cell], tracks[cell].GridUnitType == GridUnitType.Pixel ? tracks[cell].Value : desired);
            }
        }

        static double[] Share(GridLength[] tracks, IEnumerable<UIElement> children, DependencyProperty cellProperty, DependencyProperty spanProperty, double size, Func<UIElement, double> desired)
        {
            double[] sizes = new double[tracks.Length];

            foreach (FrameworkElement child in children.OfType<FrameworkElement>())
            {
                int cell = Cell(child, cellProperty, tracks);

                if (tracks[cell].GridUnitType == GridUnitType.Auto && Span(child, cell, spanProperty, tracks) == 1)
                {
                    sizes[cell] = Math.Max(sizes[cell], desired(child));
                }
            }

            double stars = tracks.Where(t => t.GridUnitType == GridUnitType.Star).Sum(t => t.Value);
            double rest = Math.Max(0, size - sizes.Sum() - tracks.Where(t => t.GridUnitType == GridUnitType.Pixel).Sum(t => t.Value));

            for (int i = 0; i < tracks.Length; i++)
            {
                sizes[i] = tracks[i].GridUnitType == GridUnitType.Pixel ? tracks[i].Value : tracks[i].GridUnitType == GridUnitType.Star ? rest * tracks[i].Value / stars : sizes[i];
            }

            return sizes;
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        internal override int VisualChildCount
        {
            get { return Child != null ? 1 : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return Child;
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Child != null ? new DependencyObject[] { Child } : Enumerable.Empty<DependencyObject>(); }
        }

        // The child inside the border and the padding.
        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness t = Inside;

            if (Child != null)
            {
                Child.Measure(new Size(Math.Max(0, availableSize.Width - t.Left - t.Right), Math.Max(0, availableSize.Height - t.Top - t.Bottom)));
            }

            Size child = Child != null ? Child.DesiredSize : new Size();

            return new Size(child.Width + t.Left + t.Right, child.Height + t.Top + t.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Thickness t = Inside;

            if (Child != null)
            {
                Child.Arrange(new Rect(t.Left, t.Top, Math.Max(0, finalSize.Width - t.Left - t.Right), Math.Max(0, finalSize.Height - t.Top - t.Bottom)));
            }

            return finalSize;
        }

        Thickness Inside
        {
            get { return new Thickness(Padding.Left + BorderThickness.Left, Padding.Top + BorderThickness.Top, Padding.Right + BorderThickness.Right, Padding.Bottom + BorderThickness.Bottom); }
        }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Border border = (Border)d;
            border.RemoveVisual(e.OldValue as UIElement);
            border.RemoveLogical(e.OldValue);
            border.AddLogical(e.NewValue);
            border.AddVisual(e.NewValue as UIElement);
        }
    }
}
