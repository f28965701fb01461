/*
 * Counts the visible columns on one frozen side of a table view model and keeps that count
 * current. Convert writes the count once, then recomputes it on each change notification for the
 * frozen-column property matching Position; disposing the returned subscription stops the updates.
 */
namespace BELSATEC.Components.Table
{
    using System;
    using System.Reactive;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;
    using System.Reactive.Linq;

    /// <summary>Converter count of visible frozen columns to a string.</summary>
    public class VisibleFrozenColumnCountConverter : IComputedPropertyConverter
    {
        /// <summary>Gets or sets the position to use to determine count.</summary>
        public FrozenSeparatorPosition Position { get; set; }

        /// <inherit />
        public IDisposable Convert(ComputedPropertyContext property)
        {
            var table = property.ViewModel as Table;
            if (table != null)
            {
                property.ConvertedValue = ConvertToCount(table);
                return NotifyPropertyChangedObservable.FromNotifyPropertyChanged(table, new[] { Position == FrozenSeparatorPosition.Left ? "LeftFrozenColumn" : "RightFrozenColumn" })
                    .Subscribe(_ => { property.ConvertedValue = ConvertToCount(table); });
            }

            // For a view model that is not a Table, no value is set and there is nothing to
            // dispose.
            return null;
        }

        /// <inherit />
        public void ConvertBack(ComputedPropertyContext property)
        {
            throw new NotImplementedException();
        }

        private int ConvertToCount(Table table)
        {
            switch (Position)
            {
                case FrozenSeparatorPosition.Left:
                    // Columns up to and including the frozen one count: a frozen index of 2 gives
                    // 3.
                    return table.LeftFrozenColumn == null ? 0 : table.LeftFrozenColumn.OrderedVisibleIndex + 1;

                case FrozenSeparatorPosition.Right:
                    // Columns from the frozen one to the end count: with 10 visible columns and a
                    // frozen index of 7, that is 10 - 7 = 3.
                    return table.RightFrozenColumn == null ? 0 : table.OrderedVisibleColumns.Length - table.RightFrozenColumn.OrderedVisibleIndex;

                default:
                    return 0;
            }
        }
    }
}
