/*
 * Keeps a table's ArrayPageSize equal to the number of whole rows that fit in the view height.
 * Convert recomputes it whenever ActualRowHeight changes, using the stored height only when it is
 * a number. ConvertBack recomputes it when the height itself is written. When the page size
 * changes, ArrayOffset is pulled back so the last page stays full.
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

    public class TablePageSizeConverter : IComputedPropertyConverter
    {
        #region IComputedPropertyConverter implementation

        public IDisposable Convert(ComputedPropertyContext property)
        {
            var table = property.ViewModel as Table;
            if (table != null)
            {
                var sizeChanged = NotifyPropertyChangedObservable.FromNotifyPropertyChanged(table, new[] { "ActualRowHeight" });
                return sizeChanged.Subscribe(__ =>
                {
                    if (property.Value != null && !double.IsNaN((double)property.Value))
                    {
                        ConvertFromViewHeight(table, (double)property.Value);
                    }
                });
            }
            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
            var table = property.ViewModel as Table;
            if (table != null)
            {
                ConvertFromViewHeight(table, (double)property.Value);
            }
        }

        /// <summary>
        /// Example: a view height of 250 and a row height of 24 give floor(10.4) = 10 rows. With
        /// ArraySize 15 and an offset of 8, the offset is clamped to 5. The offset is checked only
        /// when the page size actually changes.
        /// </summary>
        private void ConvertFromViewHeight(Table table, double viewHeight)
        {
            int value = System.Convert.ToInt32(Math.Floor(viewHeight / table.ActualRowHeight));
            if (value != table.ArrayPageSize)
            {
                table.ArrayPageSize = value;
                var maxOffset = Math.Max(0, table.ArraySize - value);
                if (table.ArrayOffset > maxOffset)
                {
                    table.ArrayOffset = maxOffset;
                }
            }
        }
        #endregion // IComputedPropertyConverter implementation
    }
}
