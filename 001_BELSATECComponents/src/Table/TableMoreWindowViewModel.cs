/*
 * Behavior for a ChildWindow in which the user picks which table columns are visible; the choices
 * are applied only when the dialog closes with a true result. When Table or IsEnabled changes, it
 * rebuilds a list of TableMoreWindowColumn wrappers and hooks the window's Closing event. Each
 * wrapper holds a pending visibility and whether the user may change it. Every change to a
 * wrapper's IsVisible runs EnsureOneColumnVisibleAtLeast, which disables the only remaining
 * visible column, overall or in the unfrozen band, so the choice can never become empty. On
 * closing with DialogResult true, each column whose pending choice differs from the table has its
 * VisibilityCommand executed.
 */
namespace BELSATEC.Components.Table
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;
    using nRoute.Components;

    public class TableMoreWindowViewModel : Behavior<ChildWindow>
    {
        public TableMoreWindowViewModel()
            : base()
        {
            SetUpSelectAllCommand();
            SetUpSelectNoneCommand();
            SetUpOKCommand();
            SetUpCancelCommand();
        }

        #region handle updates

        /// <summary>
        /// Runs from both property-changed callbacks. It needs an attached window, a table and
        /// IsEnabled all at once; otherwise it unhooks Closing and clears the list. Each wrapper
        /// starts enabled or disabled by the same rule the column toggle converter uses.
        /// </summary>
        private void PropertyChanged()
        {
            if (AssociatedObject != null && Table != null && IsEnabled)
            {
                Columns = Table.Columns.Select(c => new TableMoreWindowColumn(this, c, TableColumnCanToggleVisibilityConverter.CanToggleVisibility(c))).ToArray();
                EnsureOneColumnVisibleAtLeast();
                // Detached first, so a new table keeps a single handler, and in the else branch, so
                // leaving the enabled state does not keep applying choices.
                AssociatedObject.Closing -= Window_Closing;
                AssociatedObject.Closing += Window_Closing;
            }
            else
            {
                if (AssociatedObject != null)
                {
                    AssociatedObject.Closing -= Window_Closing;
                }
                Columns = null;
            }
        }

        /// <summary>
        /// Holds the single wrapper that this method last disabled, so it can be enabled again once
        /// another column becomes visible.
        /// </summary>
        private TableMoreWindowColumn _lastVisibleColumn = null;
        private void EnsureOneColumnVisibleAtLeast()
        {
            // The counts use the pending IsVisible values of the wrappers, not the table's current
            // visibility.
            var visibleColumns = Columns.Where(c => c.IsVisible);
            if (visibleColumns.Count() == 1)
            {
                _lastVisibleColumn = visibleColumns.First();
                _lastVisibleColumn.IsEnabled = false;
            }
            else
            {
                if (Table.AllowFrozenColumns)
                {
                    // The unfrozen band is taken in DisplayIndex order: skip the left frozen
                    // count, then take the columns that are neither left- nor right-frozen.
                    // Example: with 7 columns, 2 frozen on the left and 1 on the right, positions
                    // 2 to 5 are checked, and if only one of them is visible it is locked.
                    var unfrozenVisibleColumns = Columns.OrderBy(c => c.Column.DisplayIndex).Skip(Table.LeftFrozenColumnCount).Take(Table.OrderedColumns.Length - (Table.LeftFrozenColumnCount + Table.RightFrozenColumnCount)).Where(c => c.IsVisible);
                    if (unfrozenVisibleColumns.Count() == 1)
                    {
                        _lastVisibleColumn = unfrozenVisibleColumns.First();
                        _lastVisibleColumn.IsEnabled = false;
                    }
                    else if (_lastVisibleColumn != null)
                    {
                        _lastVisibleColumn.IsEnabled = true;
                        _lastVisibleColumn = null;
                    }
                }
                else if (_lastVisibleColumn != null)
                {
                    _lastVisibleColumn.IsEnabled = true;
                    _lastVisibleColumn = null;
                }
            }
        }

        /// <summary>
        /// Cancel or a null DialogResult applies nothing. Otherwise VisibilityCommand is executed
        /// once for each column whose pending choice differs from its current Visibility; matching
        /// columns are left alone.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (AssociatedObject.DialogResult ?? false)
            {
                foreach (var column in Columns)
                {
                    if ((column.IsVisible ? Visibility.Visible : Visibility.Collapsed) != column.Column.Visibility)
                    {
                        column.Column.VisibilityCommand.Execute(null);
                    }
                }
            }
        }

        #endregion // handle updates

        #region Properties with dependency property

        public Table Table
        {
            get
            {
                return (Table)GetValue(TableProperty);
            }
            set
            {
                SetValue(TableProperty, value);
            }
        }
        /// <summary>
        /// Changes to Table and to IsEnabled both go to PropertyChanged, so the list is rebuilt
        /// from the current table whenever either one changes.
        /// </summary>
        public static readonly DependencyProperty TableProperty = DependencyProperty.Register("Table", typeof(Table), typeof(TableMoreWindowViewModel), new PropertyMetadata(OnTablePropertyChanged));
        public const string TablePropertyName = "Table";
        private static void OnTablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TableMoreWindowViewModel).PropertyChanged();
        }

        public bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }
            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }
        /// <summary>
        /// The default is false, so no list is built and Closing is not hooked until the behavior
        /// is enabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TableMoreWindowViewModel), new PropertyMetadata(false, OnIsEnabledPropertyChanged));
        public const string IsEnabledPropertyName = "IsEnabled";
        private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TableMoreWindowViewModel).PropertyChanged();
        }
        #endregion // Properties with dependency property

        #region Dependency properties

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(System.Collections.Generic.IEnumerable<TableMoreWindowColumn>), typeof(TableMoreWindowViewModel), null);
        public const string ColumnsPropertyName = "Columns";

        public static readonly DependencyProperty SelectAllCommandProperty = DependencyProperty.Register("SelectAllCommand", typeof(ICommand), typeof(TableMoreWindowViewModel), null);
        public const string SelectAllCommandPropertyName = "SelectAllCommand";

        public static readonly DependencyProperty SelectNoneCommandProperty = DependencyProperty.Register("SelectNoneCommand", typeof(ICommand), typeof(TableMoreWindowViewModel), null);
        public const string SelectNoneCommandPropertyName = "SelectNoneCommand";

        public static readonly DependencyProperty OKCommandProperty = DependencyProperty.Register("OKCommand", typeof(ICommand), typeof(TableMoreWindowViewModel), null);
        public const string OKCommandPropertyName = "OKCommand";

        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(TableMoreWindowViewModel), null);
        public const string CancelCommandPropertyName = "CancelCommand";
        #endregion // Dependency properties

        #region Properties with dependency property
        public System.Collections.Generic.IEnumerable<TableMoreWindowColumn> Columns
        {
            get
            {
                return (System.Collections.Generic.IEnumerable<TableMoreWindowColumn>)GetValue(ColumnsProperty);
            }
            private set
            {
                SetValue(ColumnsProperty, value);
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return (ICommand)GetValue(SelectAllCommandProperty);
            }
            private set
            {
                SetValue(SelectAllCommandProperty, value);
            }
        }

        private void SetUpSelectAllCommand()
        {
            SelectAllCommand = new ActionCommand(() =>
            {
                if (Columns != null)
                {
                    foreach (var column in Columns)
                    {
                        column.IsVisible = true;
                    }
                }
            });
        }

        public ICommand SelectNoneCommand
        {
            get
            {
                return (ICommand)GetValue(SelectNoneCommandProperty);
            }
            private set
            {
                SetValue(SelectNoneCommandProperty, value);
            }
        }

        private void SetUpSelectNoneCommand()
        {
            SelectNoneCommand = new ActionCommand(() =>
            {
                if (Columns != null)
                {
                    // Hides every enabled visible column except one. If some visible column is
                    // already locked, all enabled ones are hidden because the locked one stays
                    // visible; otherwise the first enabled visible column is skipped and stays
                    // shown. The Any test runs once, when Skip is called, but the Where filter is
                    // lazy, so a column that gets locked partway through the loop is skipped.
                    var visibleColumns = Columns.Where(c => c.IsVisible && c.IsEnabled).Skip(Columns.Any(c => !c.IsEnabled && c.IsVisible) ? 0 : 1);
                    foreach (var column in visibleColumns)
                    {
                        column.IsVisible = false;
                    }
                }
            });
        }

        public ICommand OKCommand
        {
            get
            {
                return (ICommand)GetValue(OKCommandProperty);
            }
            private set
            {
                SetValue(OKCommandProperty, value);
            }
        }

        private void SetUpOKCommand()
        {
            // Setting DialogResult closes the ChildWindow, which raises Closing, and
            // Window_Closing then applies the pending choices.
            OKCommand = new ActionCommand(() =>
            {
                if (AssociatedObject != null)
                {
                    AssociatedObject.DialogResult = true;
                }
            });
        }

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            private set
            {
                SetValue(CancelCommandProperty, value);
            }
        }

        private void SetUpCancelCommand()
        {
            // A false result closes the window and Window_Closing applies nothing.
            CancelCommand = new ActionCommand(() =>
            {
                if (AssociatedObject != null)
                {
                    AssociatedObject.DialogResult = false;
                }
            });
        }
        #endregion // Properties with dependency property

        #region Super tiny model classes

        /// <summary>
        /// Wrapper for one table column that holds a pending visibility choice and whether the user
        /// may change it. The table column itself changes only in Window_Closing.
        /// </summary>
        public class TableMoreWindowColumn : ViewModel
        {
            public TableMoreWindowColumn(TableMoreWindowViewModel model, TableColumn column, bool isEnabled)
            {
                _model = model;
                _column = column;
                IsVisible = (_column.Visibility == Visibility.Visible);
                IsEnabled = isEnabled;
            }

            private TableMoreWindowViewModel _model;

            private TableColumn _column;
            public TableColumn Column { get { return _column; } }

            public const string IsEnabledPropertyName = "IsEnabled";
            private bool _backingIsEnabled = false;
            public bool IsEnabled
            {
                get
                {
                    return _backingIsEnabled;
                }
                set
                {
                    CheckForPropertyChange(IsEnabledPropertyName, ref _backingIsEnabled, value);
                }
            }

            public const string IsVisiblePropertyName = "IsVisible";
            private bool _backingIsVisible = false;
            public bool IsVisible
            {
                get
                {
                    return _backingIsVisible;
                }
                set
                {
                    // The visibility check runs only when CheckForPropertyChange returns true. The
                    // null test skips it while the first list is being built, because Columns is
                    // assigned only after every wrapper exists.
                    if (CheckForPropertyChange(IsVisiblePropertyName, ref _backingIsVisible, value) && _model.Columns != null)
                    {
                        _model.EnsureOneColumnVisibleAtLeast();
                    }
                }
            }
        }
        #endregion // Super tiny model classes
    }
}
