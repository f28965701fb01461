// Stand-in for Silverlight's ItemsControl, ItemCollection and ItemsPresenter (items stacked vertically).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    /// <summary>
    /// Shows Items, or ItemsSource when set (any IEnumerable). UI elements are shown as they are,
    /// data items through ItemTemplate; data items without a template have no visual.
    /// </summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(OnItemTemplateChanged));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        internal readonly List<UIElement> Generated = new List<UIElement>();
        ItemsPresenter _presenter;

        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        // Only read by the host, which shows each item's member of that name.
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        // ItemsSource's items when set, else Items.
        internal IEnumerable<object> ShownItems
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>() : Items; }
        }

        // The element holding the generated visuals: the template's ItemsPresenter, or this control without template.
        internal UIElement Host
        {
            get { return _presenter ?? (TemplateRoot == null ? (UIElement)this : null); }
        }

        internal override int VisualChildCount
        {
            get { return TemplateRoot != null ? 1 : Host == this ? Generated.Count : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return TemplateRoot ?? Generated[index];
        }

        internal override IEnumerable<DependencyObject> LogicalChildren
        {
            get { return Items.OfType<DependencyObject>(); }
        }

        // Without a template the items stack as in Silverlight's default items panel.
        protected override Size MeasureOverride(Size availableSize)
        {
            return Host == this ? StackPanel.Measure(Generated, availableSize, Orientation.Vertical) : base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return Host == this ? StackPanel.Arrange(Generated, finalSize, Orientation.Vertical) : base.ArrangeOverride(finalSize);
        }

        internal override void OnTemplateRootChanging()
        {
            ClearGenerated();
            _presenter = null;
        }

        internal override void OnTemplateRootChanged()
        {
            Regenerate();
        }

        internal override void OnPresenterFound(FrameworkElement presenter)
        {
            if (presenter is ItemsPresenter && _presenter == null)
            {
                _presenter = (ItemsPresenter)presenter;
                _presenter.Owner = this;
            }
        }

        void ClearGenerated()
        {
            List<UIElement> old = Generated.ToList();
            Generated.Clear();

            foreach (UIElement element in old)
            {
                if (element.VisualParent != null)
                {
                    element.VisualParent.RemoveVisual(element);
                }
            }
        }

        internal void Regenerate()
        {
            ClearGenerated();
            OnItemsChanged();
            UIElement host = Host;

            if (host == null)
            {
                return;
            }

            foreach (object item in ShownItems.ToList())
            {
                // A data item with no ItemTemplate gets no element, and DisplayMemberPath is not
                // read here, so that item stays invisible; Silverlight shows such an item as text,
                // taken from DisplayMemberPath or from the item's ToString.
                UIElement element = item as UIElement ?? (ItemTemplate != null ? new ContentPresenter { ContentTemplate = ItemTemplate, Content = item } : null);

                if (element != null)
                {
                    Generated.Add(element);
                    host.AddVisual(element);
                }
            }
        }

        internal virtual void OnItemsChanged()
        {
        }

        /// <summary>
        /// Setting ItemsSource while Items still holds entries is accepted here, and those entries
        /// just stop being shown; Silverlight throws InvalidOperationException in that case.
        /// </summary>
        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl control = (ItemsControl)d;
            INotifyCollectionChanged old = e.OldValue as INotifyCollectionChanged;
            INotifyCollectionChanged now = e.NewValue as INotifyCollectionChanged;

            if (old != null)
            {
                old.CollectionChanged -= control.OnSourceCollectionChanged;
            }

            if (now != null)
            {
                now.CollectionChanged += control.OnSourceCollectionChanged;
            }

            control.Regenerate();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the source collection rebuilds every element from scratch, so even
            // unchanged items get new visuals; Silverlight keeps the containers of items that did
            // not change.
            Regenerate();
        }

        static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsControl)d).Regenerate();
        }
    }

    /// <summary>
    /// The items a control holds in markup or code; UI elements get the control as parent.
    /// </summary>
    public sealed class ItemCollection : Collection<object>
    {
        readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            _owner.AddLogical(item);
            base.InsertItem(index, item);
            _owner.Regenerate();
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            object item = this[index];
            base.RemoveItem(index);
            _owner.Regenerate();
            _owner.RemoveLogical(item);
        }

        protected override void SetItem(int index, object item)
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

        void CheckWritable()
        {
            if (_owner.ItemsSource != null)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
        }
    }

    public class ItemsPresenter : FrameworkElement
    {
        internal ItemsControl Owner { get; set; }

        internal override int VisualChildCount
        {
            get { return Owner != null && Owner.Host == this ? Owner.Generated.Count : 0; }
        }

        internal override UIElement GetVisualChild(int index)
        {
            return Owner.Generated[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return StackPanel.Measure(VisualChildren(), availableSize, Orientation.Vertical);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return StackPanel.Arrange(VisualChildren(), finalSize, Orientation.Vertical);
        }
    }
}
