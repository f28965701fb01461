// Stand-in for Silverlight's Selector, ComboBox and ListBox: SelectedIndex, SelectedItem and SelectedValue (through SelectedValuePath) kept in step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// Setting any of the three selects the matching item and sets the other two. A SelectedValue
    /// that no item has yet is kept, and matched again when the items change.
    /// </summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectionChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectionChanged));
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectionChanged));
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Selector), null);

        bool _syncing;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        internal object ValueOf(object item)
        {
            // Only a single property name is looked up here, while Silverlight's SelectedValuePath
            // also takes a dotted property path.
            PropertyInfo property = item != null && !string.IsNullOrEmpty(SelectedValuePath) ? item.GetType().GetProperty(SelectedValuePath) : null;

            return property != null ? property.GetValue(item) : item;
        }

        internal override void OnItemsChanged()
        {
            if (SelectedValue != null)
            {
                Select(ShownItems.ToList().FindIndex(i => Equals(ValueOf(i), SelectedValue)), SelectedValue);
            }
        }

        static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Selector selector = (Selector)d;

            if (selector._syncing)
            {
                return;
            }

            List<object> items = selector.ShownItems.ToList();
            int index = e.Property == SelectedIndexProperty ? (int)e.NewValue
                : e.Property == SelectedItemProperty ? items.IndexOf(e.NewValue)
                : items.FindIndex(i => Equals(selector.ValueOf(i), e.NewValue));
            selector.Select(index < items.Count ? index : -1, e.Property == SelectedValueProperty && index < 0 ? e.NewValue : null);
        }

        /// <summary>
        /// No SelectionChanged event is raised here, unlike Silverlight's Selector, which raises it
        /// whenever the selection changes.
        /// </summary>
        void Select(int index, object unmatchedValue)
        {
            object item = index >= 0 ? ShownItems.ElementAt(index) : null;
            _syncing = true;

            try
            {
                SelectedIndex = index;
                SelectedItem = item;
                SelectedValue = index >= 0 ? ValueOf(item) : unmatchedValue;
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), null);

        /// <summary>
        /// Setting this only stores the flag, while Silverlight's ComboBox also opens or closes its
        /// popup and raises DropDownOpened or DropDownClosed.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }
    }

    public class ListBox : Selector
    {
    }
}
