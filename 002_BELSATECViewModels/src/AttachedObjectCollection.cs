/*
 * Keeps every element of an observable collection attached to one owner object. Adding an item
 * calls Attach with the owner, removing it calls Detach, and replacing does both in turn. This
 * happens before the base class raises CollectionChanged.
 */
using System;
using System.Collections.ObjectModel;

namespace BELSATEC.ViewModels
{
    public class AttachedObjectCollection<O, E> : ObservableCollection<E> where E : IAttachable
    {
        public AttachedObjectCollection(O associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        public O AssociatedObject { get; private set; }

        protected override void OnCollectionChanged(
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Only the first entry of NewItems is read; a single Add or Insert reports
                    // exactly one item.
                    E newItem = (E)e.NewItems[0];
                    newItem.Attach(AssociatedObject);

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    E oldItem = (E)e.OldItems[0];
                    oldItem.Detach();
                    E replacingItem = (E)e.NewItems[0];
                    replacingItem.Attach(AssociatedObject);

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    ((E)e.OldItems[0]).Detach();
                    break;
                // Move keeps the same items in the collection, so nothing is attached or detached
                // for it.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                default:
                    break;
            }

            // Called after attaching, so CollectionChanged handlers already see the items linked
            // to the owner.
            base.OnCollectionChanged(e);
        }
    }
}
