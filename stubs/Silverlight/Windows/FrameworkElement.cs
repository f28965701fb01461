// Stand-in for Silverlight's FrameworkElement: DataContext, names, logical parent, styles, Loaded/Unloaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

namespace System.Windows
{
    public partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = Inheriting(DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(OnStyleChanged));

        ResourceDictionary _resources;

        static DependencyProperty Inheriting(DependencyProperty dp)
        {
            dp.Inherits = true;
            return dp;
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        // The logical parent: the panel, content owner, border, items control or popup holding it.
        public DependencyObject Parent { get; private set; }

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        // Raised by Arrange when the size it gives differs from the last one.
        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseSizeChanged()
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, new SizeChangedEventArgs { OriginalSource = this });
            }
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, BindingBase binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        /// <summary>
        /// Looks in the x:Name scopes of this element and its ancestors, then walks the tree
        /// below this element and below the topmost ancestor.
        /// </summary>
        public object FindName(string name)
        {
            DependencyObject top = this;

            for (DependencyObject d = this; d != null; d = ParentOf(d))
            {
                object found = XamlReader.FindNameInScope(d, name);

                if (found != null)
                {
                    return found;
                }

                top = d;
            }

            return FindInTree(this, name) ?? (top != this ? FindInTree(top, name) : null);
        }

        static DependencyObject ParentOf(DependencyObject d)
        {
            FrameworkElement element = d as FrameworkElement;

            return element == null ? null : (DependencyObject)element.Parent ?? element.VisualParent;
        }

        internal static object FindInTree(DependencyObject d, string name)
        {
            FrameworkElement element = d as FrameworkElement;
            Inline inline = d as Inline;

            if (element != null ? element.Name == name : inline != null && inline.Name == name)
            {
                return d;
            }

            return element == null ? null : element.LogicalChildren.Select(c => FindInTree(c, name)).FirstOrDefault(f => f != null);
        }

        // Children in the element's own name scope (templates excluded).
        internal virtual IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Enumerable.Empty<DependencyObject>(); }
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();

            foreach (UIElement child in VisualChildren())
            {
                child.Measure(availableSize);
                size = new Size(Math.Max(size.Width, child.DesiredSize.Width), Math.Max(size.Height, child.DesiredSize.Height));
            }

            return size;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in VisualChildren())
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }

            return finalSize;
        }

        /// <summary>
        /// Takes the margin off, measures within Width, Height and MaxHeight, and gives back the
        /// size with the margin, no more than what was available.
        /// </summary>
        internal override Size MeasureCore(Size availableSize)
        {
            Thickness m = Margin;
            Size inner = Fit(new Size(Math.Max(0, availableSize.Width - m.Left - m.Right), Math.Max(0, availableSize.Height - m.Top - m.Bottom)));
            Size desired = Fit(MeasureOverride(inner));

            return new Size(Math.Min(availableSize.Width, desired.Width + m.Left + m.Right), Math.Min(availableSize.Height, desired.Height + m.Top + m.Bottom));
        }

        /// <summary>
        /// Arranges within the slot less the margin: stretched to it, else at the desired size
        /// placed by the alignments.
        /// </summary>
        internal override Size ArrangeCore(Size finalSize)
        {
            Thickness m = Margin;
            Size slot = new Size(Math.Max(0, finalSize.Width - m.Left - m.Right), Math.Max(0, finalSize.Height - m.Top - m.Bottom));
            Size size = Fit(new Size(HorizontalAlignment == HorizontalAlignment.Stretch ? slot.Width : Math.Min(slot.Width, DesiredSize.Width - m.Left - m.Right),
                VerticalAlignment == VerticalAlignment.Stretch ? slot.Height : Math.Min(slot.Height, DesiredSize.Height - m.Top - m.Bottom)));
            Size arranged = ArrangeOverride(size);
            double x = HorizontalAlignment == HorizontalAlignment.Right ? slot.Width - arranged.Width : HorizontalAlignment == HorizontalAlignment.Left ? 0 : (slot.Width - arranged.Width) / 2;
            double y = VerticalAlignment == VerticalAlignment.Bottom ? slot.Height - arranged.Height : VerticalAlignment == VerticalAlignment.Top ? 0 : (slot.Height - arranged.Height) / 2;
            VisualOffset = new Point(VisualOffset.X + m.Left + Math.Max(0, x), VisualOffset.Y + m.Top + Math.Max(0, y));

            return arranged;
        }

        /// <summary>
        /// Only Width, Height and MaxHeight limit the size here; Silverlight also applies MinWidth,
        /// MinHeight and MaxWidth.
        /// </summary>
        Size Fit(Size size)
        {
            return new Size(double.IsNaN(Width) ? size.Width : Width, Math.Min(MaxHeight, double.IsNaN(Height) ? size.Height : Height));
        }

        internal override void OnLiveChanged()
        {
            RoutedEventHandler handler = IsLive ? Loaded : Unloaded;

            if (handler != null)
            {
                handler(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        #region Logical parent and DataContext inheritance

        internal override DependencyObject InheritanceParent
        {
            get { return (DependencyObject)VisualParent ?? Parent; }
        }

        internal void AddLogical(object child)
        {
            FrameworkElement element = child as FrameworkElement;

            if (element != null)
            {
                if (element.Parent != null)
                {
                    throw new InvalidOperationException("Element is already the child of another element.");
                }

                Reparent(element, () => element.Parent = this);
            }
        }

        internal void RemoveLogical(object child)
        {
            FrameworkElement element = child as FrameworkElement;

            if (element != null && element.Parent == this)
            {
                Reparent(element, () => element.Parent = null);
            }
        }

        /// <summary>
        /// Runs a change of parent and reports the inherited DataContext change it causes.
        /// </summary>
        internal static void Reparent(UIElement child, Action change)
        {
            FrameworkElement element = child as FrameworkElement;
            object old = element != null ? element.DataContext : null;

            change();

            if (element != null)
            {
                element.InheritedDataContextChanged(old);
            }
        }

        void InheritedDataContextChanged(object old)
        {
            if (HasOwnValue(DataContextProperty))
            {
                return;
            }

            object value = DataContext;

            if (!Equals(old, value))
            {
                RaiseChanged(DataContextProperty, old, value);
            }
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property != DataContextProperty)
            {
                return;
            }

            // Children that inherit from this element: its visual children, and logical children
            // not (yet) placed in the visual tree.
            IEnumerable<FrameworkElement> heirs = VisualChildren().OfType<FrameworkElement>()
                .Concat(LogicalChildren.OfType<FrameworkElement>().Where(c => c.VisualParent == null && c.Parent == this));

            foreach (FrameworkElement child in heirs.ToList())
            {
                child.InheritedDataContextChanged(e.OldValue);
            }
        }

        #endregion

        #region Styles

        static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FrameworkElement)d).ApplyStyle((Style)e.OldValue, (Style)e.NewValue, StyleLayer);
        }

        /// <summary>
        /// The style's TargetType is never checked here, so a style for any type applies its
        /// setters; Silverlight throws when the TargetType does not match the element.
        /// </summary>
        internal void ApplyStyle(Style old, Style style, int layer)
        {
            Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
            Dictionary<DependencyProperty, object> oldValues = new Dictionary<DependencyProperty, object>();

            if (style != null)
            {
                style.Collect(values);
            }

            if (old != null)
            {
                old.Collect(oldValues);
            }

            foreach (DependencyProperty dp in oldValues.Keys.Where(k => !values.ContainsKey(k)))
            {
                SetLayer(dp, layer, DependencyProperty.UnsetValue);
            }

            foreach (KeyValuePair<DependencyProperty, object> setter in values)
            {
                SetLayer(setter.Key, layer, setter.Value);
            }
        }

        #endregion
    }
}
