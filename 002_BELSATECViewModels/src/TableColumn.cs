/*
 * Holds the state of one table column and reports selected changes to its owning Table. The
 * Visibility, DisplayIndex, SortOrder and ActualWidth setters act only when CheckForPropertyChange
 * reports a change and Table is set: they call the matching Table method and set
 * Table.SettingsDirty. ServerPendingActions passes each change on to the table's total as a
 * difference. The constructor builds three commands: one resets the width to its natural size, and
 * two only raise SortChanged or VisibilityChanged for subscribers. OrderedVisibleIndex and
 * VisibleIndex find the column by reference in the table's arrays, so Table must be assigned
 * before either is read.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using BELSATEC.Core;
using BELSATEC.ViewModels.ServerActions;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    /// <summary>
    /// In XAML, content placed directly inside a TableColumn element is assigned to the Widget
    /// property.
    /// </summary>
    [ContentProperty("Widget")]
    public class TableColumn : ViewModel, IServerPending
    {
        /// <summary>
        /// The three commands are created once, here. Without these calls AdjustSizeCommand,
        /// SortCommand and VisibilityCommand would stay null for any binding.
        /// </summary>
        public TableColumn()
        {
            SetAdjustSizeCommand();
            SetSortCommand();
            SetVisibilityCommand();
        }

        #region Detach

        /// <summary>
        /// Both templates are set to null through their setters, so a change notification is raised
        /// for each one that was set, and only then does the base class detach.
        /// </summary>
        public override void Detach()
        {
            EditingCellTemplate = null;
            CellTemplate = null;
            base.Detach();
        }

        #endregion

        #region Table

        public const string TablePropertyName = "Table";
        /// <summary>
        /// Back reference to the owning table, assigned from outside. While it is null, the setters
        /// below skip every table call, so changes made before assignment are never reported to a
        /// table.
        /// </summary>
        private Table _backingTable;
        public Table Table
        {
            get { return _backingTable; }
            set
            {
                CheckForPropertyChange(TablePropertyName, ref _backingTable, value);
            }
        }

        #endregion

        #region Header

        /// <summary>
        /// The <see cref="Header" /> property's name.
        /// </summary>
        public const string HeaderPropertyName = "Header";

        private string _backingHeader = null;

        /// <summary>
        /// Gets or sets the Header property and raises a property change notification if the value changed.
        /// </summary>
        public string Header
        {
            get
            {
                return _backingHeader;
            }

            set
            {
                CheckForPropertyChange(HeaderPropertyName, ref _backingHeader, value);
            }
        }

        #endregion

        #region Visibility

        public const string VisibilityPropertyName = "Visibility";
        private Visibility _backingVisibility =
            Visibility.Visible;

        [DefaultValue(Visibility.Visible)]
        public Visibility Visibility
        {
            get
            {
                return _backingVisibility;
            }
            set
            {
                // Only a real change on an attached column is reported. ColumnVisibiltyChanged
                // runs before SettingsDirty is set.
                var changed = CheckForPropertyChange(VisibilityPropertyName, ref _backingVisibility, value);
                if (changed && Table != null)
                {
                    Table.ColumnVisibiltyChanged();
                    Table.SettingsDirty = true;
                }
            }
        }

        #endregion

        #region DisplayIndex

        public const string DisplayIndexPropertyName = "DisplayIndex";
        /// <summary>
        /// Starts at -1, which is the same default TableColumnSettings gives its DisplayIndex.
        /// </summary>
        private int _backingDisplayIndex = -1;

        [DefaultValue(-1)]
        public int DisplayIndex
        {
            get
            {
                return _backingDisplayIndex;
            }
            set
            {
                // Changing the display position makes the table rebuild its column order through
                // OrderedColumnsChanged, and marks the saved settings dirty.
                var changed = CheckForPropertyChange(DisplayIndexPropertyName, ref _backingDisplayIndex, value);
                if (changed && Table != null)
                {
                    Table.OrderedColumnsChanged();
                    Table.SettingsDirty = true;
                }
            }
        }

        #endregion

        #region IsSizable

        public const string IsSizablePropertyName = "IsSizable";
        private bool _backingIsSizable =
            false;

        public bool IsSizable
        {
            get
            {
                return _backingIsSizable;
            }
            set
            {
                CheckForPropertyChange(IsSizablePropertyName, ref _backingIsSizable, value);
            }
        }

        #endregion

        #region SortOrder

        public const string SortOrderPropertyName = "SortOrder";
        private SortOrder _backingSortOrder =
            SortOrder.None;

        [DefaultValue(SortOrder.None)]
        public SortOrder SortOrder
        {
            get
            {
                return _backingSortOrder;
            }
            set
            {
                // Unlike Visibility and DisplayIndex, a sort order change calls no other table
                // method. It only marks the table's settings dirty.
                var changed = CheckForPropertyChange(SortOrderPropertyName, ref _backingSortOrder, value);
                if (changed && Table != null)
                {
                    Table.SettingsDirty = true;
                }
            }
        }

        #endregion

        #region IsHidable

        public const string IsHidablePropertyName = "IsHidable";
        private bool _backingIsHidable =
            false;

        public bool IsHidable
        {
            get
            {
                return _backingIsHidable;
            }
            set
            {
                CheckForPropertyChange(IsHidablePropertyName, ref _backingIsHidable, value);
            }
        }

        #endregion

        #region IsMovable

        public const string IsMovablePropertyName = "IsMovable";
        private bool _backingIsMovable =
            false;

        public bool IsMovable
        {
            get
            {
                return _backingIsMovable;
            }
            set
            {
                CheckForPropertyChange(IsMovablePropertyName, ref _backingIsMovable, value);
            }
        }

        #endregion

        #region IsSortable

        public const string IsSortablePropertyName = "IsSortable";
        private bool _backingIsSortable =
            false;

        public bool IsSortable
        {
            get
            {
                return _backingIsSortable;
            }
            set
            {
                CheckForPropertyChange(IsSortablePropertyName, ref _backingIsSortable, value);
            }
        }

        #endregion

        #region IsEditable

        public const string IsEditablePropertyName = "IsEditable";
        private bool _backingIsEditable =
            false;

        public bool IsEditable
        {
            get
            {
                return _backingIsEditable;
            }

            set
            {
                CheckForPropertyChange(IsEditablePropertyName, ref _backingIsEditable, value);
            }
        }

        #endregion

        #region IsSelectable

        public const string IsSelectablePropertyName = "IsSelectable";
        private bool _backingIsSelectable =
            false;

        public bool IsSelectable
        {
            get
            {
                return _backingIsSelectable;
            }

            set
            {
                CheckForPropertyChange(IsSelectablePropertyName, ref _backingIsSelectable, value);
            }
        }

        #endregion

        #region IsQueryable

        public const string IsQueryablePropertyName = "IsQueryable";
        private bool _backingIsQueryable =
            false;

        public bool IsQueryable
        {
            get
            {
                return _backingIsQueryable;
            }
            set
            {
                CheckForPropertyChange(IsQueryablePropertyName, ref _backingIsQueryable, value);
            }
        }

        #endregion

        #region Cell Template

        public const string CellTemplatePropertyName = "CellTemplate";
        private DataTemplate _backingCellTemplate =
            null;

        public DataTemplate CellTemplate
        {
            get { return _backingCellTemplate; }
            set
            {
                CheckForPropertyChange(CellTemplatePropertyName, ref _backingCellTemplate, value);
            }
        }

        #endregion

        #region EditingCellTemplate

        public const string EditingCellTemplatePropertyName = "EditingCellTemplate";
        private DataTemplate _backingEditingCellTemplate =
            null;

        public DataTemplate EditingCellTemplate
        {
            get { return _backingEditingCellTemplate; }
            set
            {
                CheckForPropertyChange(EditingCellTemplatePropertyName, ref _backingEditingCellTemplate, value);
            }
        }

        #endregion

        #region Aggregate

        /// <summary>
        /// The <see cref="Aggregate" /> property's name.
        /// </summary>
        public const string AggregatePropertyName = "Aggregate";

        private TableColumnAggregate _backingAggregate = null;

        /// <summary>
        /// Gets or sets the Aggregate property
        /// </summary>
        public TableColumnAggregate Aggregate
        {
            get
            {
                return _backingAggregate;
            }

            set
            {
                CheckForPropertyChange(AggregatePropertyName, ref _backingAggregate, value);
            }
        }

        #endregion

        #region Widget

        /// <summary>
        /// The <see cref="Widget" /> property's name.
        /// </summary>
        public const string WidgetPropertyName = "Widget";

        private ViewModel _backingWidget = null;

        /// <summary>
        /// Gets or sets the Widget property and raises a property change notification if the value changed.
        /// </summary>
        public ViewModel Widget
        {
            get
            {
                return _backingWidget;
            }

            set
            {
                CheckForPropertyChange(WidgetPropertyName, ref _backingWidget, value);
            }
        }

        #endregion

        #region HeaderAlignment

        public const string HeaderAlignmentPropertyName = "HeaderAlignment";
        private Justification _backingHeaderAlignment = Justification.Left;

        [DefaultValue(Justification.Left)]
        public Justification HeaderAlignment
        {
            get
            {
                return _backingHeaderAlignment;
            }
            set
            {
                CheckForPropertyChange(HeaderAlignmentPropertyName, ref _backingHeaderAlignment, value);
            }
        }

        #endregion

        #region Comment

        public const string CommentPropertyName = "Comment";
        private string _backingComment = null;

        /// <summary>
        /// Gets or sets the Comment property and raises a property change notification if the value changed.
        /// </summary>
        public string Comment
        {
            get
            {
                return _backingComment;
            }

            set
            {
                CheckForPropertyChange(CommentPropertyName, ref _backingComment, value);
            }
        }

        #endregion

        #region Layout

        public const string LayoutPolicyPropertyName = "LayoutPolicy";
        private LayoutPolicy _backingLayoutPolicy =
            null;

        public LayoutPolicy LayoutPolicy
        {
            get
            {
                return _backingLayoutPolicy;
            }

            set
            {
                CheckForPropertyChange(LayoutPolicyPropertyName, ref _backingLayoutPolicy, value);
            }
        }

        public const string WidthPropertyName = "Width";
        /// <summary>
        /// NaN until a width is assigned. This matches TableColumnSettings, whose NaN width is
        /// stored as a null pixelWidth.
        /// </summary>
        private double _backingWidth = Double.NaN;

        [DefaultValue(Double.NaN)]
        /// <summary>
        /// Gets or sets the width of the column.
        /// </summary>
        public double Width
        {
            get
            {
                return _backingWidth;
            }

            set
            {
                CheckForPropertyChange(WidthPropertyName, ref _backingWidth, value);
            }
        }

        public const string ActualWidthPropertyName = "ActualWidth";
        private double _backingActualWidth = Double.NaN;

        [DefaultValue(Double.NaN)]
        public double ActualWidth
        {
            get
            {
                return _backingActualWidth;
            }

            set
            {
                // On a real change the table is told which column changed its width and its
                // settings are marked dirty. This happens even when the new value is NaN.
                var changed = CheckForPropertyChange(ActualWidthPropertyName, ref _backingActualWidth, value);
                if (changed)
                {
                    if (Table != null)
                    {
                        Table.OnColumnWidthChanged(this);
                        Table.SettingsDirty = true;
                    }

                    // A concrete width set outside an AdjustSize pass turns off the layout
                    // policy's width. For example, setting ActualWidth to 120 while AdjustSize is
                    // false sets IsWidthEnabled to false. The NaN assigned by AdjustSizeCommand
                    // leaves the policy alone, because of both the flag and the NaN check.
                    if (LayoutPolicy != null && !AdjustSize && !Double.IsNaN(value))
                    {
                        LayoutPolicy.IsWidthEnabled = false;
                    }
                }
            }
        }

        public const string AdjustSizePropertyName = "AdjustSize";
        /// <summary>
        /// True only during the period AdjustSizeCommand opens. The setter is private, so only that
        /// command changes it.
        /// </summary>
        private bool _backingAdjustSize = false;

        public bool AdjustSize
        {
            get
            {
                return _backingAdjustSize;
            }
            private set
            {
                CheckForPropertyChange(AdjustSizePropertyName, ref _backingAdjustSize, value);
            }
        }

        private void SetAdjustSizeCommand()
        {
            // The order of steps matters here. The flag is raised first, so the width reset that
            // follows is treated as part of the adjustment.
            AdjustSizeCommand = new ActionCommand(() =>
            {
                AdjustSize = true;
                // If ActualWidth is already NaN, CheckForPropertyChange reports no change, so the
                // table is not notified and its settings are not marked dirty.
                ActualWidth = Double.NaN; // reset to use natural width
                // The flag is cleared later through Server.Current.DeferAction rather than here.
                // It therefore stays true for whatever runs between the reset and the deferred
                // action.
                Server.Current.DeferAction(() => { AdjustSize = false; }, 1);
            });
        }

        public ICommand AdjustSizeCommand { get; private set; }

        #endregion

        #region Sorting

        public ICommand SortCommand { get; private set; }


        /// <summary>
        /// Raised by SortCommand with this column as sender. If no handler is attached, executing
        /// the command does nothing.
        /// </summary>
        public event EventHandler SortChanged;

        private void SetSortCommand()
        {
            SortCommand = new ActionCommand(() =>
            {
                if (SortChanged != null)
                {
                    SortChanged(this, EventArgs.Empty);
                }
            });
        }

        #endregion

        #region VisibilityChanged

        public ICommand VisibilityCommand { get; private set; }
        public event EventHandler VisibilityChanged;
        private void SetVisibilityCommand()
        {
            // Raises VisibilityChanged with this column as sender. The command itself does not
            // change the Visibility property.
            VisibilityCommand = new ActionCommand(() =>
            {
                if (VisibilityChanged != null)
                    {
                        VisibilityChanged(this, EventArgs.Empty);
                    }
            });
        }

        #endregion

        #region ServerPendingActions

        #region ServerPendingActions property
        public const string ServerPendingActionsPropertyName = "ServerPendingActions";
        private int _backingServerPendingActions = 0;
        [DefaultValue(0)]
        /// <summary>
        /// Gets or sets the ServerPendingActions property and raises a property change notification if the value changed.
        /// A server pending action is defined by a background call made to the server to ensure the state of the user interface and its objects are properly synchronized.
        /// This typically occurs when the user interacts with the widget but has not yet completed their change, for instance they might have opened the sub-menu of a menu button
        /// and are expected to make a selection. In this case the widget has a pending action contributing to <see cref="ServerPendingActions"/> equal to one.
        /// </summary>
        public int ServerPendingActions
        {
            get
            {
                return _backingServerPendingActions;
            }
            set
            {
                // The old value is read before the update so the difference can be passed on.
                var oldValue = _backingServerPendingActions;
                var changed = CheckForPropertyChange(ServerPendingActionsPropertyName, ref _backingServerPendingActions, value);
                if (changed && Table != null)
                {
                    // The table keeps a running total, so only the difference is added. For
                    // example, 0→2 adds 2 and 2→1 subtracts 1. Changes made while Table is null
                    // are added to no total.
                    Table.ServerPendingActions += (value - oldValue);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns the column's position among the table's visible columns in display order, found
        /// by a linear reference search. Returns -1 when the column is not in that array.
        /// </summary>
        public int OrderedVisibleIndex
        {
            get
            {
                var orderedVisibleColumns = Table.OrderedVisibleColumns;
                for (var i = 0; i < orderedVisibleColumns.Length; i++)
                {
                    if (orderedVisibleColumns[i] == this)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        public int VisibleIndex
        {
            get
            {
                var visibleColumns = Table.VisibleColumns;
                // Starts at the column's position in Table.Columns and walks down toward 0. If the
                // column is not in Columns, IndexOf gives -1, the loop never runs and -1 is
                // returned.
                for (var i = Table.Columns.IndexOf(this); i >= 0; i--)
                {
                    // Indexes past the end of VisibleColumns are skipped. For example, at Columns
                    // index 3 with 2 visible columns, i = 3 and 2 are skipped and i = 1, then 0,
                    // are compared.
                    if (i < visibleColumns.Length && visibleColumns[i] == this)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }
    }
}
