/*
 * Keeps each added or replacing ActionViewItem pointed at the ActionViewGroup that owns this
 * collection by setting the item's Group after the base class has raised its change notification.
 */
using System;

namespace BELSATEC.ViewModels
{
    internal class ActionViewItems : System.Collections.ObjectModel.ObservableCollection<ActionViewItem>
    {
        ActionViewGroup _group;

        public ActionViewItems(ActionViewGroup group)
        {
            _group = group;
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            switch (e.Action)
            {
                // Add and Replace share one branch, and only the first entry of NewItems gets the
                // group. Remove, Move and Reset leave the items' Group as it is.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    (e.NewItems[0] as ActionViewItem).Group = _group;
                    break;
            }
        }
    }
}
