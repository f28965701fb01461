/*
 * A view model whose Items list, filled as XAML content, keeps each item's Selector property
 * pointing at the owning Selector. SelectableItems sets that back-reference when an item is added,
 * clears it when an item is removed, and does both when an item is replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Items")]
    public class Selector : ViewModel
    {
        SelectableItems _backingItems;
        public ObservableCollection<SelectableItem> Items
        {
            // Created on first access with this as owner, and exposed as a plain
            // ObservableCollection.
            get { return _backingItems ?? (_backingItems = new SelectableItems(this)); }
        }

        class SelectableItems : ObservableCollection<SelectableItem>
        {
            Selector _selector;

            public SelectableItems(Selector selector)
            {
                _selector = selector;
            }

            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                // The base call runs first, so CollectionChanged handlers see the item before its
                // Selector is set.
                base.OnCollectionChanged(e);
                // Each case reads only index 0, since ObservableCollection reports one item per
                // Add, Remove or Replace. Move needs no change because the item stays in this
                // list.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        (e.NewItems[0] as SelectableItem).Selector = _selector;
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        (e.OldItems[0] as SelectableItem).Selector = null;
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        (e.OldItems[0] as SelectableItem).Selector = null;
                        (e.NewItems[0] as SelectableItem).Selector = _selector;
                        break;
                }
            }
        }
    }
}
