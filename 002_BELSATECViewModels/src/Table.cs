/*
 * Holds the view model for a table that shows a window of rows from a larger array, along with the
 * enums the table uses. ArrayOffset, ArrayPageSize and ArraySize describe that window, and
 * ArrayCurrentRow plus each row's IsSelected hold the current row and the selection. Row clicks,
 * keyboard local actions, mouse-wheel scrolling and column moves change local state at once. They
 * then pass a compact string and an undo delegate that restores the previous state to a
 * ValueProvider. Column order is cached in arrays that are rebuilt after the server's next
 * UIUpdated event. EndInit must run after properties and columns are set, because it starts
 * frozen-column tracking and restores saved settings.
 */
namespace BELSATEC.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Json;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reactive.Linq;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Controls;
    using BELSATEC.Core;
    using BELSATEC.ViewModels.ServerActions;
    using nRoute.Components;
    using System.Text;

    /// <summary>The view model for the Table component.</summary>
    public class Table : DecoratedModel, IServerPending, ISupportInitialize
    {
        #region Property Names

        /// <summary>
        /// These names are passed to CheckForPropertyChange for change notifications, and they are
        /// also used to subscribe to changes by name in SetUpLeftFrozenColumn and
        /// SetUpRightFrozenColumn.
        /// </summary>
        public const string SettingsKeyPropertyName = "SettingsKey";
        public const string SettingsValidationKeyPropertyName = "SettingsValidationKey";
        public const string FocusSourcePropertyName = "FocusSource";
        public const string LayoutPolicyPropertyName = "LayoutPolicy";
        public const string IsEnabledPropertyName = "IsEnabled";
        public const string IsEditablePropertyName = "IsEditable";
        public const string IsSelectablePropertyName = "IsSelectable";
        public const string IsQueryablePropertyName = "IsQueryable";
        public const string IsScrollablePropertyName = "IsScrollable";
        public const string LinesVisibilityPropertyName = "LinesVisibility";
        public const string AllowFrozenColumnsPropertyName = "AllowFrozenColumns";
        public const string LeftFrozenColumnCountPropertyName = "LeftFrozenColumnCount";
        public const string LeftFrozenColumnPropertyName = "LeftFrozenColumn";
        public const string RightFrozenColumnCountPropertyName = "RightFrozenColumnCount";
        public const string RightFrozenColumnPropertyName = "RightFrozenColumn";
        public const string VisibleColumnCountPropertyName = "VisibleColumnCount";
        public const string VisibleRowCountPropertyName = "VisibleRowCount";
        public const string ActualColumnsWidthPropertyName = "ActualColumnsWidth";
        public const string ArrayOffsetPropertyName = "ArrayOffset";
        public const string ArrayPageSizePropertyName = "ArrayPageSize";
        public const string ArraySizePropertyName = "ArraySize";
        public const string MultiRowSelectionPropertyName = "MultiRowSelection";
        public const string ArrayCurrentRowPropertyName = "ArrayCurrentRow";
        public const string MinRowHeightPropertyName = "MinRowHeight";
        public const string ActualRowHeightPropertyName = "ActualRowHeight";
        public const string OrderedColumnsPropertyName = "OrderedColumns";
        public const string VisibleColumnsPropertyName = "VisibleColumns";
        public const string OrderedVisibleColumnsPropertyName = "OrderedVisibleColumns";
        public const string ShowHeaderRowPropertyName = "ShowHeaderRow";
        public const string HasAggregateRowPropertyName = "HasAggregateRow";
        public const string DragIDPropertyName = "DragID";
        public const string ServerPendingActionsPropertyName = "ServerPendingActions";

        #endregion

        #region Backing Properties

        /// <summary>
        /// When this key is null or empty, SaveSettings and RestoreSettings do nothing.
        /// </summary>
        private string _backingSettingsKey;
        /// <summary>
        /// RestoreSettings compares this key with the stored one and ignores stored settings that
        /// differ, so changing it makes old saved layouts unusable.
        /// </summary>
        private string _backingSettingsValidationKey;

        private FocusSource _backingFocusSource;

        private LayoutPolicy _backingLayoutPolicy;

        private bool _backingIsEnabled;

        private bool _backingIsEditable;

        private bool _backingIsSelectable;

        private bool _backingIsQueryable;

        private bool _backingIsScrollable;
        private TableLinesVisibility _backingLinesVisibility;

        private bool _backingAllowFrozenColumns;

        private int _backingLeftFrozenColumnCount;
        /// <summary>
        /// RestoreSettings captures these from the counts set before EndInit, and
        /// ResetToDefaultsCommand puts them back.
        /// </summary>
        private int _defaultLeftFrozenColumnCount;
        private TableColumn _backingLeftFrozenColumn;

        private int _backingRightFrozenColumnCount;
        private int _defaultRightFrozenColumnCount;
        private TableColumn _backingRightFrozenColumn;

        private int _backingVisibleColumnCount;

        private int _backingVisibleRowCount;

        private double _backingActualColumnsWidth;

        /// <summary>
        /// -1 until a real offset is set. In every use it is added to or subtracted from Rows
        /// indexes to move between page-relative and array-relative row numbers.
        /// </summary>
        private int _backingArrayOffset = -1;

        private int _backingArrayPageSize;
        private int _backingArraySize;
        private bool _backingMultiRowSelection;

        /// <summary>
        /// This is an array index, not an index into Rows, and -1 means there is no current row.
        /// Rows index ArrayCurrentRow - ArrayOffset is the current row when it lies on the page.
        /// </summary>
        private int _backingArrayCurrentRow = -1;
        private TableColumns _backingColumns;
        /// <summary>
        /// These caches stay null until first read. The dirty flags below mark a pending rebuild,
        /// so repeated changes before the next UIUpdated event cause only one rebuild.
        /// </summary>
        private TableColumn[] _backingOrderedColumns;
        private bool _backingOrderedColumnsDirty;
        private TableColumn[] _backingVisibleColumns;
        private TableColumn[] _backingOrderedVisibleColumns;
        private bool _backingOrderedVisibleColumnsDirty;
        /// <summary>
        /// ActualRowHeight starts as NaN, which the setter lets through because NaN never compares
        /// below MinRowHeight.
        /// </summary>
        private double _backingMinRowHeight = 18;
        private double _backingActualRowHeight = Double.NaN;
        private EventHandler _backingColumnWidthChanged;

        /// <summary>
        /// Rows index i stands for array row ArrayOffset + i. RowClicked and ProviderArraySelection
        /// treat the last row as the blank row for adding new rows.
        /// </summary>
        private ObservableCollection<TableRow> _backingRows;

        private ValueProvider _backingColumnDisplayIndexProvider = new ValueProvider();
        private ValueProvider _backingArraySelectionProvider = new ValueProvider();
        /// <summary>
        /// This is the array index that anchors shift-click ranges. A plain click resets it to -1,
        /// a control click sets it to the clicked row, and a shift click with -1 takes
        /// ArrayCurrentRow.
        /// </summary>
        private int _rowSelectionRoot = -1;

        private EventHandler _backingDoubleClick;
        private EventHandler _backingResetToDefaults;
        private EventHandler _backingResetSort;
        private bool _backingShowHeaderRow = true;
        private bool _backingHasAggregateRow;
        private string _backingDragID;
        private bool _backingSettingsDirty;
        private int _backingServerPendingActions;

        #endregion

        #region Constructiors

        /// <summary>
        /// Initializes a new instance of the <see cref="Table"/> class.
        /// </summary>
        public Table()
        {
            // The commands have private setters, so creating them here gives each instance one
            // fixed command object for bindings.
            SetUpMouseWheelCommand();
            SetUpLocalActionCommand();
            SetUpResetToDefaultsCommand();
            SetUpResetSortCommand();
        }

        #endregion

        #region ISupportInitialize Implementation

        /// <summary>Signals the object that initialization is starting.</summary>
        public void BeginInit()
        {
        }

        /// <summary>Signals the object that initialization is complete.</summary>
        public void EndInit()
        {
            // The frozen-column trackers start before RestoreSettings, so counts restored from
            // saved settings go through the subscriptions and update LeftFrozenColumn and
            // RightFrozenColumn.
            SetUpLeftFrozenColumn();
            SetUpRightFrozenColumn();
            RestoreSettings();
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the settings key.</summary>
        public string SettingsKey
        {
            get { return _backingSettingsKey; }
            set { CheckForPropertyChange(SettingsKeyPropertyName, ref _backingSettingsKey, value); }
        }

        /// <summary>Gets or sets the settings validation key.</summary>
        public string SettingsValidationKey
        {
            get { return _backingSettingsValidationKey; }
            set
            {
                // The settings are marked dirty only when CheckForPropertyChange reports a new
                // value, which schedules a single deferred save.
                if (CheckForPropertyChange(SettingsValidationKeyPropertyName, ref _backingSettingsValidationKey, value))
                {
                    SettingsDirty = true;
                }
            }
        }

        /// <summary>Gets or sets a source that dictates what the FocusState object can be set to.</summary>
        public FocusSource FocusSource
        {
            get { return _backingFocusSource; }
            set { CheckForPropertyChange(FocusSourcePropertyName, ref _backingFocusSource, value); }
        }

        /// <summary>Gets or sets the layout policy.</summary>
        public LayoutPolicy LayoutPolicy
        {
            get { return _backingLayoutPolicy; }
            set { CheckForPropertyChange(LayoutPolicyPropertyName, ref _backingLayoutPolicy, value); }
        }

        /// <summary>Gets or sets a value indicating whether this control is enabled.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsEnabled
        {
            get { return _backingIsEnabled; }
            set { CheckForPropertyChange(IsEnabledPropertyName, ref _backingIsEnabled, value); }
        }

        /// <summary>Gets or sets a value indicating whether this control is editable.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsEditable
        {
            get { return _backingIsEditable; }
            set { CheckForPropertyChange(IsEditablePropertyName, ref _backingIsEditable, value); }
        }

        /// <summary>Gets or sets a value indicating whether this control is selectable.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsSelectable
        {
            get { return _backingIsSelectable; }
            set { CheckForPropertyChange(IsSelectablePropertyName, ref _backingIsSelectable, value); }
        }

        /// <summary>Gets or sets a value indicating whether this control is queryable.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsQueryable
        {
            get { return _backingIsQueryable; }
            set { CheckForPropertyChange(IsQueryablePropertyName, ref _backingIsQueryable, value); }
        }

        /// <summary>Gets or sets a value indicating whether this control is scrollable.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsScrollable
        {
            get { return _backingIsScrollable; }
            set { CheckForPropertyChange(IsScrollablePropertyName, ref _backingIsScrollable, value); }
        }

        /// <summary>Gets or sets the lines visibility for the table.</summary>
        /// <value>Defaults to None.</value>
        [System.ComponentModel.DefaultValue(TableLinesVisibility.None)]
        public TableLinesVisibility LinesVisibility
        {
            get { return _backingLinesVisibility; }
            set { CheckForPropertyChange(LinesVisibilityPropertyName, ref _backingLinesVisibility, value); }
        }

        /// <summary>Gets or sets whether this table allows frozen columns.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool AllowFrozenColumns
        {
            get { return _backingAllowFrozenColumns; } 
            set { CheckForPropertyChange(AllowFrozenColumnsPropertyName, ref _backingAllowFrozenColumns, value); }
        }

        /// <summary>Gets or sets the left frozen column count.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int LeftFrozenColumnCount
        {
            get { return _backingLeftFrozenColumnCount; }
            set
            {
                // A changed count schedules a settings save. MoveColumn, RestoreSettings and
                // ResetToDefaultsCommand all set this count and so can trigger the save.
                if (CheckForPropertyChange(LeftFrozenColumnCountPropertyName, ref _backingLeftFrozenColumnCount, value))
                {
                    SettingsDirty = true;
                }
            }
        }

        /// <summary>Gets the left most frozen column.</summary>
        /// <value>The left frozen column.</value>
        public TableColumn LeftFrozenColumn
        {
            get { return _backingLeftFrozenColumn; }
            private set { CheckForPropertyChange(LeftFrozenColumnPropertyName, ref _backingLeftFrozenColumn, value); }
        }

        /// <summary>
        /// Computes the column once, then recomputes it whenever OrderedVisibleColumns,
        /// AllowFrozenColumns or LeftFrozenColumnCount raise a change, until the table's Unloaded
        /// signal ends the subscription.
        /// </summary>
        private void SetUpLeftFrozenColumn()
        {
            LeftFrozenColumn = GetLeftFrozenColumn();

            NotifyPropertyChangedObservable.FromNotifyPropertyChanged(this, 
                OrderedVisibleColumnsPropertyName, AllowFrozenColumnsPropertyName, LeftFrozenColumnCountPropertyName)
                .TakeUntil(this.Unloaded)
                .Subscribe(_ => LeftFrozenColumn = GetLeftFrozenColumn());
        }

        /// <summary>
        /// Returns the right-most visible column within the first LeftFrozenColumnCount display
        /// positions, walking left past hidden ones. Example: the order is A, B (hidden), C with a
        /// count of 2. The scan starts at B, skips it and returns A. It returns null when freezing
        /// is off, the count is 0 or below, or every column in range is hidden.
        /// </summary>
        private TableColumn GetLeftFrozenColumn()
        {
            if (AllowFrozenColumns && LeftFrozenColumnCount > 0)
            {
                // The scan runs over all ordered columns, hidden ones included, because the frozen
                // count is a count of display positions rather than of visible columns. A count
                // larger than the number of columns covers them all.
                TableColumn[] orderedColumns = OrderedColumns;
                int i;
                // The loop has no body. It only moves i left until it reaches a visible column or
                // passes position 0.
                for (i = Math.Min(LeftFrozenColumnCount, orderedColumns.Length) - 1; i >= 0 && orderedColumns[i].Visibility != Visibility.Visible; i--) ;
                return i >= 0 ? orderedColumns[i] : null;
            }
            return null;
        }

        /// <summary>Gets or sets the right frozen column count.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int RightFrozenColumnCount
        {
            get { return _backingRightFrozenColumnCount; }
            set
            {
                if (CheckForPropertyChange(RightFrozenColumnCountPropertyName, ref _backingRightFrozenColumnCount, value))
                {
                    SettingsDirty = true;
                }
            }
        }

        /// <summary>Gets the right most frozen column.</summary>
        /// <value>The right frozen column.</value>
        public TableColumn RightFrozenColumn
        {
            get { return _backingRightFrozenColumn; }
            private set { CheckForPropertyChange(RightFrozenColumnPropertyName, ref _backingRightFrozenColumn, value); }
        }

        /// <summary>
        /// Tracks the right frozen column the same way as the left one, driven by
        /// RightFrozenColumnCount instead.
        /// </summary>
        private void SetUpRightFrozenColumn()
        {
            RightFrozenColumn = GetRightFrozenColumn();

            NotifyPropertyChangedObservable.FromNotifyPropertyChanged(this,
                OrderedVisibleColumnsPropertyName, AllowFrozenColumnsPropertyName, RightFrozenColumnCountPropertyName)
                .TakeUntil(this.Unloaded)
                .Subscribe(_ => RightFrozenColumn = GetRightFrozenColumn());
        }

        /// <summary>
        /// Returns the left-most visible column among the last RightFrozenColumnCount display
        /// positions. Example: with 5 columns and a count of 2, the scan starts at position 3 and
        /// moves to 4 if 3 is hidden. A count larger than the column count starts at 0. It returns
        /// null when no visible column is found.
        /// </summary>
        private TableColumn GetRightFrozenColumn()
        {
            if (AllowFrozenColumns && RightFrozenColumnCount > 0)
            {
                TableColumn[] orderedColumns = OrderedColumns;
                int i;
                for (i = Math.Max(orderedColumns.Length - RightFrozenColumnCount, 0); i < orderedColumns.Length && orderedColumns[i].Visibility != Visibility.Visible; i++) ;
                return i < orderedColumns.Length ? orderedColumns[i] : null;
            }
            return null;
        }

        /// <summary>Gets or sets the count of columns that are visible.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int VisibleColumnCount
        {
            get { return _backingVisibleColumnCount; }
            set { CheckForPropertyChange(VisibleColumnCountPropertyName, ref _backingVisibleColumnCount, value); }
        }

        /// <summary>Gets the count of rows that are visible.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int VisibleRowCount
        {
            get { return _backingVisibleRowCount; }
            set { CheckForPropertyChange(VisibleRowCountPropertyName, ref _backingVisibleRowCount, value); }
        }

        /// <summary>Gets or sets the width of each of the columns totaled together.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0d)]
        public double ActualColumnsWidth
        {
            get { return _backingActualColumnsWidth; }
            set { CheckForPropertyChange(ActualColumnsWidthPropertyName, ref _backingActualColumnsWidth, value); }
        }

        /// <summary>Gets or sets the array offset.</summary>
        /// <value>Defaults to -1.</value>
        [System.ComponentModel.DefaultValue(-1)]
        public int ArrayOffset
        {
            get { return _backingArrayOffset; }
            set { CheckForPropertyChange(ArrayOffsetPropertyName, ref _backingArrayOffset, value); }
        }

        /// <summary>Gets the mouse wheel command.</summary>
        public ICommand MouseWheelCommand { get; private set; }

        /// <summary>
        /// Integer division of Delta by -40 turns the wheel into rows. Example: a Delta of 120
        /// gives -3, scrolling three rows toward the start, and -120 gives +3. A Delta smaller than
        /// 40 either way does not scroll. The result is clamped to 0..ArraySize - ArrayPageSize,
        /// and when the array is smaller than a page the upper bound is negative, so Max pins it to
        /// 0.
        /// </summary>
        private void SetUpMouseWheelCommand()
        {
            MouseWheelCommand = new ActionCommand<MouseWheelEventArgs>(args =>
            {
                // A command invoked with null arguments does nothing.
                if (args != null)
                {
                    ArrayOffset = Math.Max(0, Math.Min(ArrayOffset + args.Delta / -40, ArraySize - ArrayPageSize));
                }
            });
        }

        /// <summary>Gets or sets the array page size.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int ArrayPageSize
        {
            get { return _backingArrayPageSize; }
            set { CheckForPropertyChange(ArrayPageSizePropertyName, ref _backingArrayPageSize, value); }
        }

        /// <summary>Gets or sets the size of the array.</summary>
        /// <value>Defaults to 0.</value>
        [System.ComponentModel.DefaultValue(0)]
        public int ArraySize
        {
            get { return _backingArraySize; }
            set { CheckForPropertyChange(ArraySizePropertyName, ref _backingArraySize, value); }
        }

        /// <summary>Gets or sets the multi row selection.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool MultiRowSelection
        {
            get { return _backingMultiRowSelection; }
            set { CheckForPropertyChange(MultiRowSelectionPropertyName, ref _backingMultiRowSelection, value); }
        }

        /// <summary>Gets or sets the array current row.</summary>
        /// <value>Defaults to -1.</value>
        [System.ComponentModel.DefaultValue(-1)]
        public int ArrayCurrentRow
        {
            get { return _backingArrayCurrentRow; }
            set { CheckForPropertyChange(ArrayCurrentRowPropertyName, ref _backingArrayCurrentRow, value); }
        }

        /// <summary>Gets or sets the minimum height of the row.</summary>
        /// <value>Defaults to 18.</value>
        [System.ComponentModel.DefaultValue(18d)]
        public double MinRowHeight
        {
            get { return _backingMinRowHeight; }
            set
            {
                // The old minimum is kept so the setter can tell whether ActualRowHeight was only
                // sitting at that minimum.
                var prevValue = _backingMinRowHeight;
                if (CheckForPropertyChange(MinRowHeightPropertyName, ref _backingMinRowHeight, value))
                {
                    // Example: with min 18 and actual 18, setting min to 20 resets actual to NaN.
                    // With actual 25, setting min to 30 raises actual to 30. When actual is NaN,
                    // neither comparison is true and it stays NaN.
                    if (prevValue == ActualRowHeight)
                    {
                        ActualRowHeight = Double.NaN;
                    }
                    else if (value > ActualRowHeight)
                    {
                        ActualRowHeight = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the actual row.  Can range has value of MinRowHeight or greater
        /// </summary>
        /// <value>The height of the actual row.</value>
        /// <value>Defaults to Double.NaN.</value>
        [System.ComponentModel.DefaultValue(Double.NaN)]
        public double ActualRowHeight
        {
            get { return _backingActualRowHeight; }
            set
            {
                // Heights below the minimum are raised to it, while NaN is kept, because
                // comparisons with NaN are false.
                if (value < MinRowHeight)
                {
                    value = MinRowHeight;
                }
                CheckForPropertyChange(ActualRowHeightPropertyName, ref _backingActualRowHeight, value);
            }
        }

        /// <summary>Gets the column display index provider.</summary>
        public ValueProvider ColumnDisplayIndexProvider { get { return _backingColumnDisplayIndexProvider; } }

        /// <summary>The columns.</summary>
        public ObservableCollection<TableColumn> Columns
        {
            // The collection is created on first access and bound to this table. Every add, remove
            // or replace then sets the column's Table and calls ColumnsChanged.
            get { return _backingColumns ?? (_backingColumns = new TableColumns(this)); }
        }

        /// <summary>
        /// Called after every change to the Columns collection. VisibleColumns is dropped at once
        /// because its membership may differ, and the ordered caches are scheduled for rebuild.
        /// </summary>
        private void ColumnsChanged()
        {
            OrderedColumnsDirty = true;
            OrderedVisibleColumnsDirty = true;
            VisibleColumns = null;
        }

        /// <summary>
        /// Marks only the ordered caches. VisibleColumns follows collection order, not display
        /// indexes, so it stays valid.
        /// </summary>
        internal void OrderedColumnsChanged()
        {
            OrderedColumnsDirty = true;
            OrderedVisibleColumnsDirty = true;
        }

        /// <summary>Moves the column to the specified target index</summary>
        /// <param name="column">The column.</param>
        /// <param name="targetIndex">Index of the new position of the column in OrderedVisibleColumns.</param>
        /// <param name="insertBefore">if set to <c>true</c> [insert before].</param>
        public void MoveColumn(TableColumn column, int targetIndex, bool insertBefore)
        {
            // targetIndex counts positions in OrderedVisibleColumns. Anything past the end becomes
            // "after the last visible column".
            if (targetIndex >= OrderedVisibleColumns.Length)
            {
                targetIndex = OrderedVisibleColumns.Length - 1;
                insertBefore = false;
            }
            int targetDisplayIndex = OrderedVisibleColumns[targetIndex].DisplayIndex;
            int oldDisplayIndex = column.DisplayIndex;
            // Example moving right: with A..E at display indexes 0..4, B (1) is dropped on D (3).
            // With insertBefore, min = max = 2, so C moves to 1 and B to 2, giving A C B D E.
            // Without it, max is 3, so C and D each step left and B takes 3, giving A C D B E.
            int shift = oldDisplayIndex < targetDisplayIndex ? 1 : -1;
            int minDisplayIndex = shift > 0 ? oldDisplayIndex + 1 : insertBefore ? targetDisplayIndex : targetDisplayIndex + 1;
            // Example moving left: D (3) is dropped before B (1), so shift is -1, min is 1 and max
            // is 2. B and C step right to 2 and 3 and D takes 1, giving A D B C E. If a column is
            // dropped onto itself, min exceeds max and nothing moves.
            int maxDisplayIndex = shift > 0 ? insertBefore ? targetDisplayIndex - 1 : targetDisplayIndex : oldDisplayIndex - 1;
            // The frozen counts follow the column. Leaving the left or right frozen area takes one
            // off its count, and entering it adds one, so a move that stays inside an area nets
            // zero. Example: with a left count of 2, moving a column from 3 to 0 gives a count of
            // 3.
            int leftFrozenColumnShift = AllowFrozenColumns && oldDisplayIndex < LeftFrozenColumnCount ? -1 : 0;
            int rightFrozenColumnShift = AllowFrozenColumns && oldDisplayIndex >= OrderedColumns.Length - RightFrozenColumnCount ? -1 : 0;
            // The previous display index of every column is snapshotted in collection order, so
            // the undo delegate below can restore it exactly.
            var prevDisplayIndexes = Columns.Select(c => c.DisplayIndex).ToArray();
            if (minDisplayIndex <= maxDisplayIndex)
            {
                // OrderedColumns still holds the pre-move order here, and Skip/Take picks columns
                // by display position. That equals DisplayIndex only when the indexes run 0..n-1
                // without gaps.
                var columnsToMove = OrderedColumns.Skip(minDisplayIndex).Take(maxDisplayIndex - minDisplayIndex + 1).ToArray();
                foreach (var c in columnsToMove)
                {
                    c.DisplayIndex -= shift;
                }
                // The moved column takes the slot freed at the far end of the shifted range: max
                // when moving right, min when moving left.
                column.DisplayIndex = shift > 0 ? maxDisplayIndex : minDisplayIndex;
                OrderedColumnsDirty = true;
                OrderedVisibleColumnsDirty = true;
            }
            leftFrozenColumnShift += AllowFrozenColumns && targetDisplayIndex < LeftFrozenColumnCount ? 1 : 0;
            rightFrozenColumnShift += AllowFrozenColumns && targetDisplayIndex >= OrderedColumns.Length - RightFrozenColumnCount ? 1 : 0;

            // Both counts are applied even when no column moved. In that case the two shifts for
            // each side usually cancel out.
            this.LeftFrozenColumnCount += leftFrozenColumnShift;
            this.RightFrozenColumnCount += rightFrozenColumnShift;

            if (minDisplayIndex <= maxDisplayIndex)
            {
                // The message lists every column's new display index in collection order,
                // separated by semicolons. For the A C B D E example above it is "0;2;1;3;4".
                var sb = Columns.Aggregate(new StringBuilder(), (b, c) => { if (b.Length > 0) { b.Append(';'); } return b.Append(c.DisplayIndex); });
                // The undo delegate writes back the snapshot and subtracts the same frozen-count
                // shifts that were added above.
                ColumnDisplayIndexProvider.Value(sb.ToString(), () =>
                {
                    for (int i = 0; i < prevDisplayIndexes.Length; i++)
                    {
                        Columns[i].DisplayIndex = prevDisplayIndexes[i];
                    }
                    this.LeftFrozenColumnCount -= leftFrozenColumnShift;
                    this.RightFrozenColumnCount -= rightFrozenColumnShift;
                });
            }
        }

        /// <summary>The columns sorted by their display indexes.</summary>
        public TableColumn[] OrderedColumns
        {
            // The array is built on first read. OrderBy is stable, so columns with equal
            // DisplayIndex keep their collection order.
            get { return _backingOrderedColumns ?? (_backingOrderedColumns = Columns.OrderBy(c => c.DisplayIndex).ToArray()); }
        }
        private bool OrderedColumnsDirty
        {
            get { return _backingOrderedColumnsDirty; }
            set
            {
                // The setter acts only on true, only when a cache exists to refresh, and only if
                // no refresh is pending. Setting false does nothing, and with no cache the next
                // read builds a fresh array anyway.
                if (_backingOrderedColumns != null && value && !_backingOrderedColumnsDirty)
                {
                    // Take(1) makes a single rebuild on the next UIUpdated event of
                    // Server.Current, and TakeUntil drops it if the table unloads first. The
                    // rebuild clears the pending flag and raises the change notification through
                    // CheckForPropertyChange.
                    Observable.FromEventPattern(Server.Current, "UIUpdated").Take(1).TakeUntil(this.Unloaded).Subscribe(_ =>
                    {
                        _backingOrderedColumnsDirty = false;
                        if (_backingOrderedColumns != null)
                        {
                            CheckForPropertyChange(OrderedColumnsPropertyName,
                                ref _backingOrderedColumns, Columns.OrderBy(c => c.DisplayIndex).ToArray());
                        }
                    });
                    // The flag is set after subscribing and cleared only by the subscription
                    // callback, so later marks before UIUpdated are absorbed.
                    _backingOrderedColumnsDirty = true;
                }
            }
        }

        /// <summary>Gets the visible columns.</summary>
        /// <value>The visible columns.</value>
        internal TableColumn[] VisibleColumns
        {
            // The list is in collection order, not display order. TableRows uses it to pair each
            // cell index with a column.
            get { return _backingVisibleColumns ?? (_backingVisibleColumns = Columns.Where(c => c.Visibility == Visibility.Visible).ToArray()); }
            // Every assignment clears the cache, whatever the assigned value, so the next read
            // rebuilds it from Columns.
            set { _backingVisibleColumns = null; }
        }

        /// <summary>
        /// The visible list is dropped at once, and the display-ordered visible list is rebuilt on
        /// the next UIUpdated event.
        /// </summary>
        internal void ColumnVisibiltyChanged()
        {
            VisibleColumns = null;
            OrderedVisibleColumnsDirty = true;
        }

        /// <summary>The visible columns sorted by their display indexes.</summary>
        public TableColumn[] OrderedVisibleColumns
        { 
            // This is built from OrderedColumns, so it uses whatever order that cache holds at the
            // time of reading.
            get { return _backingOrderedVisibleColumns ?? (_backingOrderedVisibleColumns = OrderedColumns.Where(c => c.Visibility == Visibility.Visible).ToArray()); }
        }
        private bool OrderedVisibleColumnsDirty
        {
            get { return _backingOrderedVisibleColumnsDirty; }
            set
            {
                if (_backingOrderedVisibleColumns != null && value && !_backingOrderedVisibleColumnsDirty)
                {
                    // OrderedColumns is marked as well, because the visible ordered list is
                    // derived from it.
                    OrderedColumnsDirty = true;
                    Observable.FromEventPattern(Server.Current, "UIUpdated").Take(1).TakeUntil(this.Unloaded).Subscribe(_ =>
                    {
                        _backingOrderedVisibleColumnsDirty = false;
                        if (_backingOrderedVisibleColumns != null)
                        {
                            CheckForPropertyChange(OrderedVisibleColumnsPropertyName, ref _backingOrderedVisibleColumns, OrderedColumns.Where(c => c.Visibility == Visibility.Visible).ToArray());
                        }
                    });
                    _backingOrderedVisibleColumnsDirty = true;
                }
            }
        }
        
        /// <summary>Occurs when column width changed.</summary>
        public event EventHandler ColumnWidthChanged
        {
            // Handlers are kept in a single multicast delegate field and combined or removed by
            // hand. The same pattern is used by DoubleClick, ResetToDefaults and ResetSort.
            add { _backingColumnWidthChanged = (EventHandler)Delegate.Combine(_backingColumnWidthChanged, value); }
            remove { _backingColumnWidthChanged = (EventHandler)Delegate.Remove(_backingColumnWidthChanged, value); }
        }

        /// <summary>
        /// The column argument is not passed on. Handlers receive this table and EventArgs.Empty.
        /// </summary>
        public void OnColumnWidthChanged(TableColumn column)
        {
            if (_backingColumnWidthChanged != null) { _backingColumnWidthChanged(this, EventArgs.Empty); }
        }
        /// <summary>Gets the rows.</summary>
        public ObservableCollection<TableRow> Rows
        {
            // The collection is created on first access and bound to this table, so added or
            // replaced rows get their Table and cell columns set.
            get { return _backingRows ?? (_backingRows = new TableRows(this)); }
        }

        /// <summary>
        /// Gets the array selection provider.
        /// </summary>
        /// <value>The array selection provider.</value>
        public ValueProvider ArraySelectionProvider { get { return _backingArraySelectionProvider; } }

        /// <summary>
        /// A row's old state, the opposite of state, is recorded only when it actually flips. The
        /// undo list therefore holds only real changes, and replaying it in reverse restores the
        /// original selection.
        /// </summary>
        private void SetIsSelected(int i, bool state, List<KeyValuePair<int, bool>> undoActions)
        {
            if (Rows[i].IsSelected != state)
            {
                undoActions.Add(new KeyValuePair<int, bool>(i, !state));
                Rows[i].IsSelected = state;
            }
        }

        internal void RowClicked(TableRow row)
        {
            // The row's page position is turned into an array index. Example: Rows index 3 with
            // ArrayOffset 100 gives 103.
            int newCurrentRow = Rows.IndexOf(row) + ArrayOffset;
            int modifiers = 0;
            // Modifier bits are 1 for Shift and 2 for Control, and the Apple key counts as
            // Control. They are read only in multi-row mode, so single-row tables always act as a
            // plain click.
            if (MultiRowSelection)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) { modifiers |= 1; }
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) { modifiers |= 2; }
                else if ((Keyboard.Modifiers & ModifierKeys.Apple) == ModifierKeys.Apple) { modifiers |= 2; }
            }
            // Only rows whose content is Visible count as real data rows. A modified click on any
            // other row is ignored completely.
            bool arraySelectionState = Rows[newCurrentRow - ArrayOffset].ContentVisibility == RowContentVisibility.Visible;
            if (MultiRowSelection && modifiers != 0 && !arraySelectionState) return;

            // A plain click on a non-data row keeps the existing current row as the target instead
            // of moving to the clicked row.
            if (!arraySelectionState)
            {
                newCurrentRow = ArrayCurrentRow;
            }
            List<KeyValuePair<int, bool>> undoActions = null;
            if (MultiRowSelection)
            {
                if (newCurrentRow > -1 && newCurrentRow - ArrayOffset < Rows.Count - 1) //last row is blank for adding new rows
                {                        
                    undoActions = UpdateRowSelection(modifiers, newCurrentRow);
                }
            }
            else
            {
                // In single-row mode the selection changes only for non-editable tables, and never
                // for the blank last row or a non-data row.
                if (!IsEditable && newCurrentRow - ArrayOffset < Rows.Count - 1)
                {
                    if (arraySelectionState)
                    {
                        undoActions = UpdateRowSelection(modifiers, newCurrentRow);
                    }
                }
            }
            // This is called even when nothing changed, so the provider still receives the click
            // with its page index and modifiers.
            ProviderArraySelection(modifiers, newCurrentRow, undoActions);

            // In multi-row mode, a plain click on a non-data row has already reselected the
            // current row alone. This step deselects that row too and sends a control message for
            // it, leaving nothing selected.
            if (MultiRowSelection && ArrayCurrentRow > -1 && !arraySelectionState)
            {
                undoActions = new List<KeyValuePair<int, bool>>();
                // A current row scrolled off the page has no row here to deselect.
                if (ArrayOffset <= ArrayCurrentRow && ArrayCurrentRow - ArrayOffset < Rows.Count)
                    SetIsSelected(ArrayCurrentRow - ArrayOffset, false, undoActions);

                ProviderArraySelection(2, ArrayCurrentRow, undoActions);
            }
        }

        /// <summary>
        /// Returns the list of selection flips made, which ProviderArraySelection uses for undo.
        /// Indexes into Rows are array indexes minus ArrayOffset.
        /// </summary>
        private List<KeyValuePair<int, bool>> UpdateRowSelection(int modifiers, int newCurrentRow)
        {
            // Select or Deselect Rows in Array
            var undoActions = new List<KeyValuePair<int, bool>>();
            switch (modifiers)
            {
                case 0:
                    // Basic
                    _rowSelectionRoot = -1;
                    int i;
                    // Example: with ArrayOffset 100 and target 103, Rows 0-2 are deselected, row 3
                    // is selected and the rest are deselected.
                    for (i = 0; i < Math.Min(Rows.Count, newCurrentRow - ArrayOffset); i++)
                    {
                        SetIsSelected(i, false, undoActions);
                    }
                    if (i < Rows.Count && newCurrentRow >= ArrayOffset)
                    {
                        SetIsSelected(i, true, undoActions);
                    }
                    for (i++; i < Rows.Count; i++)
                    {
                        SetIsSelected(i, false, undoActions);
                    }
                    break;
                case 1:
                    // Shift click selects the range from the selection root
                    if (_rowSelectionRoot == -1)
                    {
                        _rowSelectionRoot = ArrayCurrentRow;
                    }

                    // The range between the root and the target is clipped to the visible page.
                    // Example: with root 102, offset 100, page size 10 and target 105, min is 102
                    // and max is 106. Rows 0-1 are cleared, Rows 2-5 are selected and the rest are
                    // cleared.
                    int minIndex = Math.Max(ArrayOffset, Math.Min(_rowSelectionRoot, newCurrentRow));
                    int maxIndex = Math.Min(Math.Max(_rowSelectionRoot, newCurrentRow) + 1, ArrayOffset + ArrayPageSize);
                    for (i = 0; i < minIndex - ArrayOffset; i++)
                    {
                        SetIsSelected(i, false, undoActions);
                    }
                    for (; i < maxIndex - ArrayOffset; i++)
                    {
                        SetIsSelected(i, true, undoActions);
                    }
                    for (; i < Rows.Count; i++)
                    {
                        SetIsSelected(i, false, undoActions);
                    }
                    break;
                case 2:
                    // Control click toggles
                    _rowSelectionRoot = newCurrentRow;

                    int index = newCurrentRow - ArrayOffset;
                    if (0 <= index && index < Rows.Count)
                    {
                        SetIsSelected(index, !Rows[index].IsSelected, undoActions);
                    }
                    break;
                case 3:
                    // Shift + control click
                    if (_rowSelectionRoot == -1)
                    {
                        _rowSelectionRoot = ArrayCurrentRow;
                    }
                    // The added range runs from ArrayCurrentRow, not from the root, and nothing
                    // outside it is cleared. The root is filled in only for a later shift click.
                    int minIndex2 = Math.Max(ArrayOffset, Math.Min(ArrayCurrentRow, newCurrentRow));
                    int maxIndex2 = Math.Min(Math.Max(ArrayCurrentRow, newCurrentRow) + 1, ArrayOffset + ArrayPageSize);
                    for (int j = minIndex2 - ArrayOffset; j < maxIndex2 - ArrayOffset; j++)
                    {
                        SetIsSelected(j, true, undoActions);
                    }
                    break;
            }
            return undoActions;
        }

        private void ProviderArraySelection(int modifiers, int newCurrentRow, List<KeyValuePair<int, bool>> undoActions)
        {
            System.Action undoAction = null;
            // Undo work and IsCurrent moves happen only when a selection flip was recorded or the
            // current row changes. Otherwise the provider gets a null undo action.
            if ((undoActions != null && undoActions.Count > 0) || ArrayCurrentRow != newCurrentRow)
            {
                // Both indexes are page-relative and captured now. The undo rebuilds
                // ArrayCurrentRow from oldIndex plus ArrayOffset as it is when the undo runs.
                int newIndex = newCurrentRow - ArrayOffset;
                int oldIndex = ArrayCurrentRow - ArrayOffset;
                undoAction = () =>
                {
                    ArrayCurrentRow = oldIndex + ArrayOffset;
                    // The checks against Rows.Count - 1 keep the blank last row and rows off the
                    // page from ever being marked current.
                    if (0 <= newIndex && newIndex < Rows.Count - 1)
                    {
                        Rows[newIndex].IsCurrent = false;
                    }
                    if (0 <= oldIndex && oldIndex < Rows.Count - 1)
                    {
                        Rows[oldIndex].IsCurrent = true;
                    }
                    if (undoActions != null)
                    {
                        // Replaying in reverse means that if one row flipped twice, its earliest
                        // recorded state is the one left.
                        foreach (var kv in Enumerable.Reverse(undoActions))
                        {
                            Rows[kv.Key].IsSelected = kv.Value;
                        }
                    }
                };
                ArrayCurrentRow = newCurrentRow;
                if (0 <= oldIndex && oldIndex < Rows.Count - 1)
                {
                    Rows[oldIndex].IsCurrent = false;
                }
                if (0 <= newIndex && newIndex < Rows.Count - 1)
                {
                    Rows[newIndex].IsCurrent = true;
                }
            }
            // The message is the page-relative current row, followed by ";modifiers" when any are
            // set. Example: with offset 100, row 103 and Shift, it sends "3;1". A plain click
            // sends "3".
            ArraySelectionProvider.Value(string.Format("{0}{1}", newCurrentRow - ArrayOffset, modifiers != 0 ? string.Format(";{0}", modifiers) : string.Empty), undoAction);
        }

        /// <summary>Occurs when a row is double-clicked.</summary>
        public event EventHandler DoubleClick
        {
            add { _backingDoubleClick = (EventHandler)Delegate.Combine(_backingDoubleClick, value); }
            remove { _backingDoubleClick = (EventHandler)Delegate.Remove(_backingDoubleClick, value); }
        }

        internal void RowDoubleClicked(TableRow row)
        {
            // The clicked row is not passed on. Handlers receive only this table and
            // EventArgs.Empty.
            if (_backingDoubleClick != null) { _backingDoubleClick(this, EventArgs.Empty); }
        }

        /// <summary>Occurs when the reset to defaults button is clicked.</summary>
        public event EventHandler ResetToDefaults
        {
            add { _backingResetToDefaults = (EventHandler)Delegate.Combine(_backingResetToDefaults, value); }
            remove { _backingResetToDefaults = (EventHandler)Delegate.Remove(_backingResetToDefaults, value); }
        }

        /// <summary>
        /// Gets or sets the command invoked when the ResetToDefaults Button is clicked.
        /// </summary>
        public ICommand ResetToDefaultsCommand { get; private set; }
        private void SetUpResetToDefaultsCommand()
        {
            ResetToDefaultsCommand = new ActionCommand(() =>
            {
                // The frozen counts return to the values captured in RestoreSettings. Columns with
                // a LayoutPolicy get width sizing re-enabled and ActualWidth set to NaN before the
                // event is raised.
                LeftFrozenColumnCount = _defaultLeftFrozenColumnCount; RightFrozenColumnCount = _defaultRightFrozenColumnCount;
                foreach (var column in Columns.Where(c => c.LayoutPolicy != null))
                {
                    column.LayoutPolicy.IsWidthEnabled = true;
                    column.ActualWidth = Double.NaN;
                }
                if (_backingResetToDefaults != null) { _backingResetToDefaults(this, EventArgs.Empty); }
            });
        }

        /// <summary>Occurs when the reset sort button is clicked.</summary>
        public event EventHandler ResetSort
        {
            add { _backingResetSort = (EventHandler)Delegate.Combine(_backingResetSort, value); }
            remove { _backingResetSort = (EventHandler)Delegate.Remove(_backingResetSort, value); }
        }

        /// <summary>
        /// Gets or sets the command invoked when the ResetSort Button is clicked.
        /// </summary>
        public ICommand ResetSortCommand { get; private set; }
        private void SetUpResetSortCommand()
        {
            // The command only raises ResetSort and changes no local state.
            ResetSortCommand = new ActionCommand(() => { if (_backingResetSort != null) { _backingResetSort(this, EventArgs.Empty); } });
        }

        /// <summary>Gets or sets the whether this table shows header row.</summary>
        /// <value>Defaults to true.</value>
        [System.ComponentModel.DefaultValue(true)]
        public bool ShowHeaderRow
        {
            get { return _backingShowHeaderRow; }
            set { CheckForPropertyChange(ShowHeaderRowPropertyName, ref _backingShowHeaderRow, value); }
        }

        /// <summary>Gets or sets the whether this table shows aggregate row.</summary>
        /// <value>Defaults to false.</value>
        [System.ComponentModel.DefaultValue(false)]
        public bool HasAggregateRow
        {
            get { return _backingHasAggregateRow; }
            set { CheckForPropertyChange(HasAggregateRowPropertyName, ref _backingHasAggregateRow, value); }
        }

        /// <summary>Gets or sets the drag ID.</summary>
        public string DragID
        {
            get { return _backingDragID; }
            set { CheckForPropertyChange(DragIDPropertyName, ref _backingDragID, value); }
        }

        /// <summary>Gets the local action signal command.</summary>
        public ICommand LocalActionCommand { get; private set; }

        private void SetUpLocalActionCommand()
        {
            // Each action name maps to a base movement plus modifiers: "select…" uses 1 (Shift)
            // and "extselect…" uses 3 (Shift and Control). The new row and offset are computed on
            // copies and applied together at the end. An unknown name leaves args unchanged, apart
            // from the local flags.
            LocalActionCommand = new ActionCommand<LocalActionArgs>(args =>
            {
                bool hasChanged = true;
                bool isInvalidAction = false;
                int currentRowCopy = ArrayCurrentRow;
                int arrayOffsetCopy = ArrayOffset;
                string actionName = null;
                int modifiers = 0;
                if (args.ActionName == "firstrow")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "prevpage")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "prevrow")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "nextrow")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "nextpage")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "lastrow")
                {
                    actionName = args.ActionName;
                }
                else if (args.ActionName == "extselectprevrow")
                {
                    modifiers = 3; actionName = "prevrow";
                }
                else if (args.ActionName == "selectprevrow")
                {
                    modifiers = 1; actionName = "prevrow";
                }
                else if (args.ActionName == "extselectnextrow")
                {
                    modifiers = 3; actionName = "nextrow";
                }
                else if (args.ActionName == "selectnextrow")
                {
                    modifiers = 1; actionName = "nextrow";
                }
                else if (args.ActionName == "extselectfirstrow")
                {
                    modifiers = 3; actionName = "firstrow";
                }
                else if (args.ActionName == "selectfirstrow")
                {
                    modifiers = 1; actionName = "firstrow";
                }
                else if (args.ActionName == "extselectlastrow")
                {
                    modifiers = 3; actionName = "lastrow";
                }
                else if (args.ActionName == "selectlastrow")
                {
                    modifiers = 1; actionName = "lastrow";
                }
                else if (args.ActionName == "extselectprevpage")
                {
                    modifiers = 3; actionName = "prevpage";
                }
                else if (args.ActionName == "selectprevpage")
                {
                    modifiers = 1; actionName = "prevpage";
                }
                else if (args.ActionName == "extselectnextpage")
                {
                    modifiers = 3; actionName = "nextpage";
                }
                else if (args.ActionName == "selectnextpage")
                {
                    modifiers = 1; actionName = "nextpage";
                }
                else
                {
                    isInvalidAction = true;
                    hasChanged = false;
                }

                if (!string.IsNullOrEmpty(actionName))
                {
                    if (actionName == "firstrow")
                    {
                        // Both the current row and the page go to the array start.
                        currentRowCopy = arrayOffsetCopy = 0;
                    }
                    else if (actionName == "prevpage")
                    {
                        // At or above the page top, the page scrolls up by ArrayPageSize - 1 and
                        // the current row goes to the new top. Otherwise the current row jumps to
                        // the page top. Example: with offset 20 and page 10, current 20 gives 11
                        // for both, while current 25 gives 20.
                        if (currentRowCopy <= arrayOffsetCopy)
                        {
                            currentRowCopy = arrayOffsetCopy = Math.Max(0, currentRowCopy - ArrayPageSize + 1);
                        }
                        else
                        {
                            currentRowCopy = arrayOffsetCopy;
                        }
                    }
                    else if (actionName == "prevrow")
                    {
                        // The row moves up unless it is already 0. The offset then changes only as
                        // far as needed to keep the row on the page, including when the row was
                        // below the page.
                        if (currentRowCopy > 0) { currentRowCopy--; }
                        if (currentRowCopy < arrayOffsetCopy)
                        {
                            arrayOffsetCopy = currentRowCopy;
                        }
                        else if (currentRowCopy > arrayOffsetCopy + ArrayPageSize - 1)
                        {
                            arrayOffsetCopy = currentRowCopy - ArrayPageSize + 1;
                        }
                    }
                    else if (actionName == "nextrow")
                    {
                        // Example: with offset 20, page 10 and current 29, the row becomes 30,
                        // which is past 29, the page bottom, so the offset becomes 21. The row
                        // stops at ArraySize - 1.
                        if (currentRowCopy < ArraySize - 1) { currentRowCopy++; }
                        if (currentRowCopy < arrayOffsetCopy)
                        {
                            arrayOffsetCopy = currentRowCopy;
                        }
                        else if (currentRowCopy > arrayOffsetCopy + ArrayPageSize - 1)
                        {
                            arrayOffsetCopy = currentRowCopy - ArrayPageSize + 1;
                        }
                    }
                    else if (actionName == "nextpage")
                    {
                        // Above the page bottom, the row jumps to the bottom, capped at the last
                        // array row. At the bottom, it moves ArrayPageSize - 1 rows and the page
                        // follows. Example: with offset 20, page 10, current 29 and size 100, the
                        // row becomes 38 and the offset 29.
                        if (currentRowCopy < arrayOffsetCopy + ArrayPageSize - 1)
                        {
                            currentRowCopy = Math.Min(ArraySize - 1, arrayOffsetCopy + ArrayPageSize - 1);
                        }
                        else
                        {
                            currentRowCopy = Math.Min(ArraySize - 1, currentRowCopy + ArrayPageSize - 1);
                            arrayOffsetCopy = Math.Max(0, currentRowCopy - ArrayPageSize + 1);
                        }
                    }
                    else if (actionName == "lastrow")
                    {
                        currentRowCopy = ArraySize - 1;
                        // The offset puts the last row at the page bottom, or 0 when the whole
                        // array fits on one page.
                        arrayOffsetCopy = Math.Max(0, ArraySize - ArrayPageSize);
                    }
                }

                // Every recognised action is kept local, including ones that end up changing
                // nothing, while unknown ones are still forwarded.
                if (!isInvalidAction) { args.ForwardToServer = false; }

                if (hasChanged)
                {
                    args.Handled = true;
                    List<KeyValuePair<int, bool>> undoActions = null;
                    // Selection flips are applied locally only for non-editable tables when the
                    // page does not scroll and the row changes. A scrolling move sends only the
                    // new offset and current row.
                    if (!IsEditable && ArrayOffset == arrayOffsetCopy && currentRowCopy != ArrayCurrentRow)
                    {
                        undoActions = UpdateRowSelection(modifiers, currentRowCopy);
                    }
                    // The offset is set before sending, so the message index is relative to the
                    // new page. Example: with new offset 21 and row 30, it sends "9".
                    ArrayOffset = arrayOffsetCopy;
                    ProviderArraySelection(modifiers, currentRowCopy, undoActions);
                }
            });
        }

        /// <summary>gets or sets whether the IService object setting needs saving.</summary>
        public bool SettingsDirty
        {
            get { return _backingSettingsDirty; }
            internal set
            {
                // The first true schedules a single deferred SaveSettings through
                // Server.Current.DeferAction, and the callback clears the flag after saving.
                // Further trues before then are absorbed, and assigning false does nothing.
                if (value && !_backingSettingsDirty)
                {
                    Server.Current.DeferAction(() =>
                    {
                        SaveSettings();
                        _backingSettingsDirty = false;
                    }, 1);
                    _backingSettingsDirty = true;
                }
            }
        }

        private void SaveSettings()
        {
            if (!string.IsNullOrEmpty(SettingsKey))
            {
                // Only the first sorted column in collection order is stored. Its Columns index is
                // recorded, or -1 when no column is sorted.
                var sortedColumn = Columns.FirstOrDefault(c => c.SortOrder != BELSATEC.ViewModels.SortOrder.None);
                var settings = new TableSettings
                {
                    ValidationKey = this.SettingsValidationKey,
                    SortedColumnIndex = sortedColumn != null ? this.Columns.IndexOf(sortedColumn) : -1,
                    SortOrder = sortedColumn != null ? sortedColumn.SortOrder : BELSATEC.ViewModels.SortOrder.None,
                    LeftFrozenColumnCount = this.AllowFrozenColumns ? this.LeftFrozenColumnCount : 0,
                    RightFrozenColumnCount = this.AllowFrozenColumns ? this.RightFrozenColumnCount : 0 };
                // Column settings are stored in collection order, matching how RestoreSettings
                // pairs them back with Columns by position.
                settings.ColumnSettings = Columns.Select(c => new TableColumnSettings
                {
                    DisplayIndex = c.DisplayIndex,
                    Visibility = c.Visibility,
                    Width = c.ActualWidth
                }).ToList();
                TableSettings.Save(SettingsKey, settings);
            }
        }

        private void RestoreSettings()
        {
            // The counts set before EndInit are captured as defaults before any saved values
            // overwrite them.
            _defaultLeftFrozenColumnCount = LeftFrozenColumnCount;
            _defaultRightFrozenColumnCount = RightFrozenColumnCount;
            if (!string.IsNullOrEmpty(SettingsKey))
            {
                var settings = TableSettings.Load(SettingsKey);
                // Saved settings apply only when their validation key equals the current one. A
                // null key matches only null.
                if (settings != null && settings.ValidationKey == SettingsValidationKey)
                {
                    // Restoring counts that differ from the current ones marks the settings dirty,
                    // which schedules a save.
                    this.LeftFrozenColumnCount = this.AllowFrozenColumns ? settings.LeftFrozenColumnCount : 0;
                    this.RightFrozenColumnCount = this.AllowFrozenColumns ? settings.RightFrozenColumnCount : 0;
                    // Saved widths are applied by position. Extra saved entries are skipped, and
                    // columns beyond the saved list keep their widths.
                    var colEnum = Columns.GetEnumerator();
                    foreach (var colSetting in settings.ColumnSettings)
                    {
                        if (colEnum.MoveNext())
                        {
                            colEnum.Current.ActualWidth = colSetting.Width;
                        }
                    }
                }
            }
        }

        /// <summary>Gets or sets the count of pending server actions.</summary>
        [System.ComponentModel.DefaultValue(0)]
        public int ServerPendingActions
        {
            get { return _backingServerPendingActions; }
            set { CheckForPropertyChange(ServerPendingActionsPropertyName, ref _backingServerPendingActions, value); }
        }
        #endregion




        #region Private Classes

        /// <summary>
        /// Keeps each column's Table pointing at the owning table while it is in the collection.
        /// After every change it calls ColumnsChanged so the cached column arrays are refreshed.
        /// </summary>
        private class TableColumns : ObservableCollection<TableColumn>
        {
            private Table _table;

            /// <summary>
            /// Initializes a new instance of the <see cref="TableColumns"/> class.
            /// </summary>
            /// <param name="table">The table.</param>
            public TableColumns(Table table)
            {
                _table = table;
            }

            /// <summary>
            /// Occurs when the collection changes, either by adding or removing an item.
            /// </summary>
            /// <param name="e"></param>
            protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        {
                            // ObservableCollection raises Add, Remove and Replace for one item at
                            // a time, so only the first item is read.
                            TableColumn column = e.NewItems[0] as TableColumn;
                            column.Table = _table;
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        {
                            TableColumn column = e.OldItems[0] as TableColumn;
                            column.Table = null;
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        {
                            TableColumn newColumn = e.NewItems[0] as TableColumn;
                            newColumn.Table = _table;
                            TableColumn oldColumn = e.OldItems[0] as TableColumn;
                            oldColumn.Table = null;
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        //do nothing - the display index changes will handle this
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        //do nothing - the items wont have been added yet
                        break;
                }
                // The base notification runs first, so listeners see the change before the table
                // marks its caches.
                base.OnCollectionChanged(e);
                _table.ColumnsChanged();
            }
        }

        /// <summary>
        /// Binds rows added or replaced in Rows to the owning table. Each cell i is attached to
        /// VisibleColumns[i], so cells follow the visible columns in collection order and a row may
        /// not have more cells than there are visible columns.
        /// </summary>
        private class TableRows : ObservableCollection<TableRow>
        {
            private Table _table;

            /// <summary>
            /// Initializes a new instance of the <see cref="TableRows"/> class.
            /// </summary>
            /// <param name="table">The table.</param>
            public TableRows(Table table)
            {
                _table = table;
            }

            /// <summary>
            /// Occurs when the collection changes, either by adding or removing an item.
            /// </summary>
            /// <param name="e"></param>
            protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        {
                            var row = e.NewItems[0] as TableRow;
                            row.Table = _table;
                            for (int i = 0; i < row.Cells.Count; i++)
                            {
                                row.Cells[i].Column = _table.VisibleColumns[i];
                            }
                        }
                        break;                    
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        {
                            var row = e.NewItems[0] as TableRow;
                            row.Table = _table;
                            for (int i = 0; i < row.Cells.Count; i++)
                            {
                                row.Cells[i].Column = _table.VisibleColumns[i];
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        //do nothing - the display index changes will handle this
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        //do nothing - the items wont have been added yet
                        break;
                }
                base.OnCollectionChanged(e);
            }
        }
        #endregion
    }

	#region RowContentVisibility

	/// <summary>
	/// RowClicked treats only Visible as a data row that can be selected or made current.
	/// </summary>
	public enum RowContentVisibility
	{
		Visible,
		Collapsed,
		Dimmed
	}
	#endregion

	/// <summary>
	/// Each …Initial member is its base bit plus the next higher bit. For example, AllInitial 0x03
	/// is All 0x01 plus 0x02, and CanGrowInitial 0x30 is CanGrow 0x10 plus 0x20.
	/// </summary>
	public enum SizePolicy
	{
		All = 0x01,
		AllInitial = 0x03,
		CanShrink = 0x04,
		CanShrinkInitial = 0x0C,
		CanGrow = 0x10,
		CanGrowInitial = 0x30,
		Fixed = 0x40,
		// The layout's names: at least the hint (Min), the content's own size (PreferedMin), the
		// size fixed from the first measure (Content), and the flags it strips (Initial: every
		// Initial bit above).
		Min = CanGrow,
		PreferedMin = All,
		Content = 0x80,
		Initial = 0x2A,
		Hint = 0x100,
		Disabled = 0x200
	}

	#region SortOrder

	/// <summary>
	/// SaveSettings stores the first column whose value is not None, and that column's position.
	/// </summary>
	public enum SortOrder
	{
		None,
		Ascending,
		Descending,
	}
	#endregion

	#region TableLinesVisibility

	/// <summary>
	/// Table.LinesVisibility defaults to None.
	/// </summary>
	public enum TableLinesVisibility
	{
		None,
		Horizontal,
		Vertical,
		All
	}
	#endregion
	
	#region FieldSelection

	public enum FieldSelection
	{
		Unselectable, 
		Selectable, 
		Selected, 
		Focused
	}
	#endregion
}
