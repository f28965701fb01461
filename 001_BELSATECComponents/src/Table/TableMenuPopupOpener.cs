/*
 * Trigger action that opens the table's column menu at the mouse position and works out which
 * freeze options the clicked column offers. Invoke clears all state first. Then, when a table is
 * bound and the parameter is a mouse event, it takes the first FrameworkElement in the event
 * source's GetAncestorsOrSelf sequence and uses its DataContext as the clicked column. Three
 * commands, created once in the constructor, read Table and CurrentColumn only when executed and
 * change the table's left or right frozen column counts. The freeze flags and the popup state are
 * exposed as dependency properties so a view can bind to them.
 */
namespace BELSATEC.Components.Table
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using BELSATEC.Core;
    using BELSATEC.ViewModels;
    using nRoute.Components;

    public class TableMenuPopupOpener : TriggerAction<FrameworkElement>
    {
        #region Dependency properties

        /// <summary>
        /// Without a Table, Invoke only clears the state and leaves the popup closed.
        /// </summary>
        public static readonly DependencyProperty TableProperty = DependencyProperty.Register("Table", typeof(Table), typeof(TableMenuPopupOpener), null);
        public const string TablePropertyName = "Table";

        public static readonly DependencyProperty CurrentColumnProperty = DependencyProperty.Register("CurrentColumn", typeof(TableColumn), typeof(TableMenuPopupOpener), null);
        public const string CurrentColumnPropertyName = "CurrentColumn";

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(TableMenuPopupOpener), new PropertyMetadata(false));
        public const string IsOpenPropertyName = "IsOpen";

        public static readonly DependencyProperty MousePositionProperty = DependencyProperty.Register("MousePosition", typeof(Point), typeof(TableMenuPopupOpener), new PropertyMetadata(new Point(0, 0)));
        public const string MousePositionPropertyName = "MousePosition";

        public static readonly DependencyProperty CanLeftFreezeProperty = DependencyProperty.Register("CanLeftFreeze", typeof(bool), typeof(TableMenuPopupOpener), new PropertyMetadata(false));
        public const string CanLeftFreezePropertyName = "CanLeftFreeze";

        public static readonly DependencyProperty CanRightFreezeProperty = DependencyProperty.Register("CanRightFreeze", typeof(bool), typeof(TableMenuPopupOpener), new PropertyMetadata(false));
        public const string CanRightFreezePropertyName = "CanRightFreeze";

        public static readonly DependencyProperty IsLeftFrozenProperty = DependencyProperty.Register("IsLeftFrozen", typeof(bool), typeof(TableMenuPopupOpener), new PropertyMetadata(false));
        public const string IsLeftFrozenPropertyName = "IsLeftFrozen";

        public static readonly DependencyProperty IsRightFrozenProperty = DependencyProperty.Register("IsRightFrozen", typeof(bool), typeof(TableMenuPopupOpener), new PropertyMetadata(false));
        public const string IsRightFrozenPropertyName = "IsRightFrozen";

        public static readonly DependencyProperty LeftFreezeCommandProperty = DependencyProperty.Register("LeftFreezeCommand", typeof(ICommand), typeof(TableMenuPopupOpener), null);
        public const string LeftFreezeCommandPropertyName = "LeftFreezeCommand";

        public static readonly DependencyProperty RightFreezeCommandProperty = DependencyProperty.Register("RightFreezeCommand", typeof(ICommand), typeof(TableMenuPopupOpener), null);
        public const string RightFreezeCommandPropertyName = "RightFreezeCommand";

        public static readonly DependencyProperty UnfreezeCommandProperty = DependencyProperty.Register("UnfreezeCommand", typeof(ICommand), typeof(TableMenuPopupOpener), null);
        public const string UnfreezeCommandPropertyName = "UnfreezeCommand";

        #endregion // Dependency properties

        #region Constructors

        /// <summary>
        /// Because the commands read Table and CurrentColumn only when they run, binding a
        /// different table needs no new commands.
        /// </summary>
        public TableMenuPopupOpener()
            : base()
        {
            SetUpLeftFreezeCommand();
            SetUpRightFreezeCommand();
            SetUpUnfreezeCommand();
        }

        #endregion // Constructors

        #region Base class overrides

        /// <summary>
        /// Every flag is cleared before anything else, so a click that lands on no column leaves no
        /// column or freeze state from an earlier opening.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            CurrentColumn = null;
            IsOpen = false;
            CanLeftFreeze = false;
            CanRightFreeze = false;
            IsLeftFrozen = false;
            IsRightFrozen = false;

            if (Table != null)
            {
                MouseEventArgs mouseEventArgs = parameter as MouseEventArgs;
                if (mouseEventArgs != null)
                {
                    DependencyObject source = mouseEventArgs.OriginalSource as DependencyObject;
                    if (source != null)
                    {
                        var element = source.GetAncestorsOrSelf().OfType<FrameworkElement>().FirstOrDefault();
                        if (element != null)
                        {
                            // Only an element whose DataContext is a TableColumn sets
                            // CurrentColumn and the freeze flags; any other element leaves them
                            // all false.
                            var currentColumn = element.DataContext as TableColumn;
                            if (currentColumn != null)
                            {
                                IsLeftFrozen = currentColumn == Table.LeftFrozenColumn;
                                IsRightFrozen = currentColumn == Table.RightFrozenColumn;

                                // Freezing to the left through this column must leave at least one
                                // unfrozen visible column before the right frozen column, or
                                // before the end. Example: with 6 visible columns and no right
                                // frozen column, lastVisibleIndex is 6. A column at index 4 can be
                                // frozen (6 > 5), but one at index 5 cannot (6 > 6 is false). A
                                // column that is already left-frozen always keeps the option,
                                // which then unfreezes it.
                                int lastVisibleIndex = Table.RightFrozenColumn != null ? Table.RightFrozenColumn.OrderedVisibleIndex
                                    : Table.OrderedVisibleColumns.Length;
                                CanLeftFreeze = IsLeftFrozen || lastVisibleIndex > currentColumn.OrderedVisibleIndex + 1;

                                // This is the mirror check for the right side. With a left frozen
                                // column at index 2, a column at index 4 can be frozen to the
                                // right (2 < 3), but one at index 3 cannot (2 < 2 is false), so at
                                // least one visible column stays unfrozen between the two frozen
                                // bands.
                                int firstVisibleIndex = Table.LeftFrozenColumn != null ? Table.LeftFrozenColumn.OrderedVisibleIndex : -1;
                                CanRightFreeze = IsRightFrozen || firstVisibleIndex < currentColumn.OrderedVisibleIndex - 1;

                                CurrentColumn = currentColumn;
                            }
                        }
                    }
                    // Once a table is bound, the position is set and the popup opens for any mouse
                    // event, even when no column was found under the pointer. The position is
                    // measured relative to the element this action is attached to.
                    MousePosition = mouseEventArgs.GetPosition(AssociatedObject);
                    IsOpen = true;
                }
            }
        }

        #endregion // Base class overrides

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

        public TableColumn CurrentColumn
        {
            get
            {
                return (TableColumn)GetValue(CurrentColumnProperty);
            }
            set
            {
                SetValue(CurrentColumnProperty, value);
            }
        }

        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }
            set
            {
                SetValue(IsOpenProperty, value);
            }
        }

        public Point MousePosition
        {
            get
            {
                return (Point)GetValue(MousePositionProperty);
            }
            private set
            {
                SetValue(MousePositionProperty, value);
            }
        }

        public bool CanLeftFreeze
        {
            get
            {
                return (bool)GetValue(CanLeftFreezeProperty);
            }
            private set
            {
                SetValue(CanLeftFreezeProperty, value);
            }
        }

        public bool CanRightFreeze
        {
            get
            {
                return (bool)GetValue(CanRightFreezeProperty);
            }
            private set
            {
                SetValue(CanRightFreezeProperty, value);
            }
        }

        public bool IsLeftFrozen
        {
            get
            {
                return (bool)GetValue(IsLeftFrozenProperty);
            }
            set
            {
                SetValue(IsLeftFrozenProperty, value);
            }
        }

        public bool IsRightFrozen
        {
            get
            {
                return (bool)GetValue(IsRightFrozenProperty);
            }
            set
            {
                SetValue(IsRightFrozenProperty, value);
            }
        }

        public ICommand LeftFreezeCommand
        {
            get
            {
                return (ICommand)GetValue(LeftFreezeCommandProperty);
            }
            private set
            {
                SetValue(LeftFreezeCommandProperty, value);
            }
        }

        /// <summary>
        /// Toggles left freezing at the current column using its DisplayIndex, not its visible
        /// index. Freezing sets the count so this column is the last frozen one: DisplayIndex 2
        /// gives a count of 3. Unfreezing sets the count to the DisplayIndex, so only the columns
        /// before this one stay frozen. IsLeftFrozen is updated here by hand because Invoke is the
        /// only other place that sets it.
        /// </summary>
        private void SetUpLeftFreezeCommand()
        {
            LeftFreezeCommand = new ActionCommand(() =>
            {
                if (Table != null && CurrentColumn != null)
                {
                    if (IsLeftFrozen)
                    {
                        Table.LeftFrozenColumnCount = CurrentColumn.DisplayIndex;
                        IsLeftFrozen = false;
                    }
                    else
                    {
                        Table.LeftFrozenColumnCount = CurrentColumn.DisplayIndex + 1;
                        IsLeftFrozen = true;
                    }
                }
            });
        }

        public ICommand RightFreezeCommand
        {
            get
            {
                return (ICommand)GetValue(RightFreezeCommandProperty);
            }
            private set
            {
                SetValue(RightFreezeCommandProperty, value);
            }
        }

        /// <summary>
        /// Right counts are measured from the end of all ordered columns. Example: with 8 columns
        /// and DisplayIndex 5, freezing sets the count to 3 (columns 5 to 7). Unfreezing sets it to
        /// 2, so only the columns after this one stay frozen.
        /// </summary>
        private void SetUpRightFreezeCommand()
        {
            RightFreezeCommand = new ActionCommand(() =>
            {
                if (Table == null || CurrentColumn == null)
                {
                    return;
                }

                if (IsRightFrozen)
                {
                    Table.RightFrozenColumnCount = Table.OrderedColumns.Length - CurrentColumn.DisplayIndex - 1;
                    IsRightFrozen = false;
                }
                else
                {
                    Table.RightFrozenColumnCount = Table.OrderedColumns.Length - CurrentColumn.DisplayIndex;
                    IsRightFrozen = true;
                }
            });
        }

        public ICommand UnfreezeCommand
        {
            get
            {
                return (ICommand)GetValue(UnfreezeCommandProperty);
            }
            private set
            {
                SetValue(UnfreezeCommandProperty, value);
            }
        }

        /// <summary>
        /// Clears both frozen bands in one statement: the chained assignment sets
        /// RightFrozenColumnCount to 0 and then gives LeftFrozenColumnCount the same value.
        /// </summary>
        private void SetUpUnfreezeCommand()
        {
            UnfreezeCommand = new ActionCommand(() =>
            {
                if (Table != null)
                {
                    Table.LeftFrozenColumnCount = Table.RightFrozenColumnCount = 0;
                }
            });
        }
        #endregion
    }
}
