/*
 * Computes a state string for table rows: an optional TableElementState followed by "odd" or
 * "even" from the row's absolute position, joined with ':'. Convert sets the value at once and
 * returns a subscription that recomputes it whenever TableElementState or the table's ArrayOffset
 * changes. Disposing that subscription stops the updates.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Text;
using BELSATEC.Core;
using BELSATEC.ViewModels;

namespace BELSATEC.Components.Table
{
    public class DecoratedTableRowElementStateConverter : DependencyObject, IComputedPropertyConverter
    {
        public const string TableElementStatePropertyName = "TableElementState";
        public static readonly DependencyProperty TableElementStateProperty =
            DependencyProperty.Register(TableElementStatePropertyName, typeof(string), typeof(DecoratedTableRowElementStateConverter), null);

        public IDisposable Convert(ComputedPropertyContext property)
        {
            // View models that are not rows get no value and a null subscription.
            if (property.ViewModel is TableRow)
            {
                var row = property.ViewModel as TableRow;
                property.ConvertedValue = ConvertToStates(row, TableElementState);
                return DependencyPropertyObservable
                    .FromDependencyProperty(this, TableElementStatePropertyName)
                    .Merge(NotifyPropertyChangedObservable
                            .FromNotifyPropertyChanged(row.Table, "ArrayOffset"))
                    .Subscribe(_ => property.ConvertedValue = ConvertToStates(row, TableElementState));
            }

            return null;
        }

        public void ConvertBack(ComputedPropertyContext property)
        {
        }

        private static string ConvertToStates(TableRow row, string tableElementState)
        {
            StringBuilder states = null;
            if (!String.IsNullOrEmpty(tableElementState))
                states = AddState(states, tableElementState);

            // Position is ArrayOffset plus the index within Rows, and an even position is labelled
            // "odd", so rows count from one. Example: offset 10 and index 3 give 13, which is
            // labelled "even"; with TableElementState "selected" the result is "selected:even".
            states = AddState(states, (row.Table.ArrayOffset + row.Table.Rows.IndexOf(row)) % 2 == 0 ? "odd" : "even");

            return states?.ToString();
        }

        /// <summary>
        /// Starts the builder on the first state and inserts ':' before each later one.
        /// </summary>
        private static StringBuilder AddState(StringBuilder states, string state)
        {
            if (states == null)
                states = new StringBuilder();
            else
                states.Append(':');

            states.Append(state);
            return states;
        }

        #region public string TableElementState
        public string TableElementState
        {
            get { return (string)GetValue(TableElementStateProperty); }
            set { SetValue(TableElementStateProperty, value); }
        }
        #endregion
    }
}
