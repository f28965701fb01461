/*
 * Computes whether a table column's visibility can be toggled, and keeps that value current.
 * Convert sets the first value, then recomputes it when the table's visible column order changes,
 * when its left or right frozen column changes, when the column's IsEditable changes, or when the
 * static FocusChanged event of FocusSource fires. Disposing the returned subscription stops these
 * updates. A column qualifies when it belongs to a table and is hidable. A visible, editable
 * column must also have no cell holding server focus, and hiding it must not empty the table or
 * the unfrozen band.
 */
namespace BELSATEC.Components.Table
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;

    public class TableColumnCanToggleVisibilityConverter : IComputedPropertyConverter
    {
        #region IComputedPropertyConverter implementation

        public IDisposable Convert(ComputedPropertyContext property)
        {
            // Any view model that is not a TableColumn gets no value and no subscription, and null
            // is returned.
            var column = property.ViewModel as TableColumn;
            if (column != null)
            {
                property.ConvertedValue = ConvertToValue(column);

                var isVisibleOrFrozenChanged = NotifyPropertyChangedObservable.FromNotifyPropertyChanged(column, new[] { "Table.OrderedVisibleColumns", "Table.LeftFrozenColumn", "Table.RightFrozenColumn" });
                var isEditableChanged = NotifyPropertyChangedObservable.FromNotifyPropertyChanged(column, new[] { "IsEditable" });
                var focusSourceChanged = Observable.FromEventPattern<EventArgs>(typeof(FocusSource), "FocusChanged");
                return isVisibleOrFrozenChanged.Merge(isEditableChanged).Merge(focusSourceChanged).Subscribe(_ => property.ConvertedValue = ConvertToValue(column));
            }
            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
        }

        /// <summary>
        /// A collapsed column only has to pass CanToggleVisibility. A visible column must also pass
        /// LeavesOneColumnVisibleAtLeast, so the last visible column can never be hidden from here.
        /// </summary>
        private static bool ConvertToValue(TableColumn column)
        {
            return column.Table != null && CanToggleVisibility(column) && (column.Visibility == Visibility.Collapsed || LeavesOneColumnVisibleAtLeast(column));
        }

        /// <summary>
        /// Returns false when hiding this column would leave nothing visible, either in the whole
        /// table or in the unfrozen band.
        /// </summary>
        private static bool LeavesOneColumnVisibleAtLeast(TableColumn column)
        {
            if (column.Table.OrderedVisibleColumns.Length == 1)
            {
                return false;
            }

            if (column.Table.AllowFrozenColumns)
            {
                // Without frozen columns the bounds fall just outside the visible range: right is
                // Length and left is -1. Example: a right frozen column at index 4 and a left
                // frozen column at index 2 give right - left = 2, so only index 3 is unfrozen, and
                // hiding the column at index 3 is refused.
                var right = column.Table.RightFrozenColumn != null ? column.Table.RightFrozenColumn.OrderedVisibleIndex : column.Table.OrderedVisibleColumns.Length;
                var left = column.Table.LeftFrozenColumn != null ? column.Table.LeftFrozenColumn.OrderedVisibleIndex : -1;
                if (right - left <= 2 && column.OrderedVisibleIndex - 1 == left)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CanToggleVisibility(TableColumn column)
        {
            if (!column.IsHidable)
            {
                return false;
            }

            if (column.Visibility == Visibility.Collapsed)
            {
                return true;
            }

            if (!column.IsEditable)
            {
                return true;
            }

            // For a visible, editable column, hiding is blocked while the cell at this column's
            // position holds server focus in any row. The position is found in the first row and
            // the same index is used for every row.
            var rows = column.Table.Rows;
            if (rows.Count == 0)
            {
                return true;
            }

            var cell = rows[0].Cells.FirstOrDefault(c => c.Column == column);
            if (cell == null)
            {
                return true;
            }

            int index = rows[0].Cells.IndexOf(cell);
            return column.Table.Rows.FirstOrDefault(r =>
            {
                var focusSource = r.Cells[index].Value.FocusSource;
                return focusSource != null && focusSource.HasServerFocus;
            }) == null;
        }
        #endregion // IComputedPropertyConverter implementation
    }
}
