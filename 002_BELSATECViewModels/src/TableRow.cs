/*
 * Holds one table row: its cells, selection and current flags, content visibility, and two values
 * derived from the owning Table. Assigning a non-null Table computes IsMasterRow and
 * IsDragEnabled, and IsDragEnabled also gets a subscription that keeps it up to date. The row's
 * cell collection links each added or replaced cell to this row and to the visible column at the
 * same index. The click commands pass the row to Table, so Table must be set before they run, and
 * Table.VisibleColumns must have an entry for every cell index used.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using nRoute.Components;
using System.Reactive.Linq;
using BELSATEC.Core;
using System.Reactive.Disposables;

namespace BELSATEC.ViewModels
{
    [ContentProperty("Cells")]
    public class TableRow : ViewModel
    {

        public TableRow()
        {
            SetUpClickCommand();
            SetUpDoubleClickCommand();
        }

        private Table _backingTable;
        public Table Table
        {
            get { return _backingTable; }
            // The field is assigned directly, without a change notification. Assigning null leaves
            // IsMasterRow and IsDragEnabled as they were.
            internal set
            {
                _backingTable = value;

                //forcing these here makes them happen explicitly on purpose rather than inside of getters or general use of the viewmodel

                if (value != null)
                {
                    // Both derived values read Table, so they run only after the field is set.
                    // Each non-null assignment runs them again, and SetUpIsDragEnabledValue then
                    // adds another subscription.
                    SetUpIsMasterRow();
                    SetUpIsDragEnabledValue();
                }
            }
        }

        #region IsSelected
        /// <summary>
        /// If this row is selected, refer to TableModel for info on selection. Default value is false.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _backingIsSelected = false;

        [DefaultValue(false)]
        public bool IsSelected
        {
            get { return _backingIsSelected; }
            set
            {
                CheckForPropertyChange(IsSelectedPropertyName, ref _backingIsSelected, value);
            }
        }

        #endregion

        #region IsCurrent

        /// <summary>
        /// If this row is current, refer to TableModel for info on current. Default value is false.
        /// </summary>
        public const string IsCurrentPropertyName = "IsCurrent";
        private bool _backingIsCurrent = false;

        [DefaultValue(false)]
        public bool IsCurrent
        {
            get { return _backingIsCurrent; }
            set
            {
                CheckForPropertyChange(IsCurrentPropertyName, ref _backingIsCurrent, value);
            }
        }

        #endregion

        #region ContentVisibility

        public const string ContentVisibilityPropertyName = "ContentVisibility";
        private RowContentVisibility _backingContentVisibility = RowContentVisibility.Visible;
        [DefaultValue(RowContentVisibility.Visible)]
        public RowContentVisibility ContentVisibility
        {
            get { return _backingContentVisibility; }
            set
            {
                CheckForPropertyChange(ContentVisibilityPropertyName, ref _backingContentVisibility, value);
            }
        }

        #endregion

        #region IsMasterRow

        /// <summary>
        /// Rows should only call this method once they set their TableModel

        /// </summary>
        public const string IsMasterRowPropertyName = "IsMasterRow";
        private bool _backingIsMasterRow = false;

        [DefaultValue(false)]
        public bool IsMasterRow
        {
            get { return _backingIsMasterRow; }
            private set
            {
                CheckForPropertyChange(IsMasterRowPropertyName, ref _backingIsMasterRow, value);
            }
        }

        /// <summary>
        /// Computed once for each Table assignment and not updated when Table.Rows changes later.
        /// If Rows is empty at that point, FirstOrDefault returns null and the row is not the
        /// master row.
        /// </summary>
        private void SetUpIsMasterRow()
        {
            IsMasterRow = Table.Rows.FirstOrDefault() == this;
        }

        #endregion

        #region Cells
        private ObservableCollection<TableCell> _cells;

        public ObservableCollection<TableCell> Cells
        {
            // Created on first access and bound to this row, so every cell added to it is linked
            // back to the row.
            get { return _cells ?? (_cells = new TableCells(this)); }
        }

        private class TableCells : ObservableCollection<TableCell>
        {
            private TableRow _row;
            public TableCells(TableRow row)
            {
                this._row = row;
            }

            /// <summary>
            /// Only Add and Replace link the new cell. Move and Remove change nothing, so a moved
            /// cell keeps the Column it was given at its old index.
            /// </summary>
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            // Only the first new item is handled, which is enough for the
                            // single-item events that ObservableCollection raises.
                            var cell = (TableCell)e.NewItems[0];
                            cell.Row = _row;
                            if (_row.Table != null)
                            {
                                // The column is chosen by position. For example, a cell inserted
                                // at index 2 gets VisibleColumns[2]. Without a Table, Column is
                                // left unchanged.
                                cell.Column = _row.Table.VisibleColumns[e.NewStartingIndex];
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        {
                            var cell = (TableCell)e.NewItems[0];
                            cell.Row = _row;
                            if (_row.Table != null)
                            {
                                cell.Column = _row.Table.VisibleColumns[e.NewStartingIndex];
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                }

                // The base call comes last, so CollectionChanged handlers already see Row and
                // Column set on the new cell.
                base.OnCollectionChanged(e);
            }
        }
        #endregion

        #region Click

        public ICommand ClickCommand { get; private set; }

        private void SetUpClickCommand()
        {
            // Hands this row to the table. Table must be set when the command executes.
            ClickCommand = new ActionCommand(() => Table.RowClicked(this));
        }

        #endregion

        #region DoubleClick

        public ICommand DoubleClickCommand { get; private set; }

        private void SetUpDoubleClickCommand()
        {
            // Executes only while ContentVisibility is Visible. Otherwise the can-execute check
            // blocks the double click.
            DoubleClickCommand = new ActionCommand(() => Table.RowDoubleClicked(this), () => ContentVisibility == RowContentVisibility.Visible);
        }

        #endregion

        #region IsDragEnabled

        public const string IsDragEnabledPropertyName = "IsDragEnabled";
        private bool _backingIsDragEnabled = false;
        /// <summary>
        /// Is this row a candidate for drag?
        /// </summary>
        [DefaultValue(false)]
        public bool IsDragEnabled
        {
            get { return _backingIsDragEnabled; }
            private set
            {
                CheckForPropertyChange(IsDragEnabledPropertyName, ref _backingIsDragEnabled, value);
            }
        }

        private void SetUpIsDragEnabledValue()
        {
            // A row can be dragged only when the table is enabled and not editable, and the row's
            // content is visible.
            IsDragEnabled = Table.IsEnabled && !Table.IsEditable && ContentVisibility == RowContentVisibility.Visible;

            // Recomputes when this row's ContentVisibility or the table's IsEditable changes,
            // until Unloaded fires. Table.IsEnabled is read again at each recompute, but a change
            // to it alone does not trigger one.
            NotifyPropertyChangedObservable.FromNotifyPropertyChanged(this, ContentVisibilityPropertyName)
                .Merge(NotifyPropertyChangedObservable.FromNotifyPropertyChanged(Table, "IsEditable"))
                .TakeUntil(Unloaded)
                .Subscribe(_ => IsDragEnabled = Table.IsEnabled && !Table.IsEditable && ContentVisibility == RowContentVisibility.Visible);
        }
        #endregion
    }
}
