/*
 * Implements column reordering for a table through drag-and-drop callbacks: Start accepts a column
 * as the source, Enter records the target, Over works out from the mouse's x position which
 * visible column the drop would land on and on which side, and Drop asks the table to move the
 * column there. State lives in fields between these calls and Finished clears it. Nothing happens
 * unless Start accepted the source.
 */
using System.Windows;
using System.Windows.Media;
using BELSATEC.Components.DragDrop;
using BELSATEC.Components.Table;
using BELSATEC.ViewModels;

namespace BELSATEC.Components.Table
{
    /// <summary>
    /// Handles the dragging of table columns, using the standard drag and drop service.
    /// </summary>
    public class ColumnDragHandler : DragHandler
    {
        private DragSource _dragSource;
        private DragTarget _dragTarget;

        /// <summary>
        /// Set by Over and used by Drop: an index into OrderedVisibleColumns, or its length when
        /// the pointer is past the last column, plus which side of that column to insert on.
        /// </summary>
        private int _targetColumnIndex;
        private bool _insertBeforeTarget;

        /// <summary>
        /// True when frozen columns leave room for only one unfrozen column and this is it.
        /// Example: left frozen at index 0 and right frozen at 2 give 2 - 0 = 2, and column 1 sits
        /// right after the left one, so its drag is refused.
        /// </summary>
        private static bool IsLastVisibleUnfrozenColumn(TableColumn column)
        {
            if (column.Table.AllowFrozenColumns)
            {
                // If we are so close to the borders that the InsertHotSpot will occupy the entire space...
                int rightIndex = column.Table.RightFrozenColumn != null ? column.Table.RightFrozenColumn.OrderedVisibleIndex : column.Table.OrderedVisibleColumns.Length;
                int leftIndex = column.Table.LeftFrozenColumn != null ? column.Table.LeftFrozenColumn.OrderedVisibleIndex : -1;
                if (((rightIndex - leftIndex) <= 2) && ((column.OrderedVisibleIndex - 1) == leftIndex))
                {
                    return true;
                }
            }
            return false;
        }

        #region DragHandler Members

        public void Start(DragSource dragSource)
        {
            TableColumn column = dragSource.DragItem as TableColumn;
            // A refused column leaves _dragSource null, which turns every later callback into a
            // no-op.
            if ((column != null) && !IsLastVisibleUnfrozenColumn(column))
            {
                _dragSource = dragSource;
            }
        }

        /// <summary>
        /// Clears the drag state, so the next drag must pass Start again.
        /// </summary>
        public void Finished()
        {
            _dragSource = null;
            _dragTarget = null;
            _insertBeforeTarget = false;
        }

        public void Enter(DragTarget dragTarget)
        {
            if (_dragSource != null)
            {
                // Over and Drop read _dragTarget, so Enter must come before them.
                _dragTarget = dragTarget;
            }
        }

        public void Over(BELSATEC.Components.DragDrop.DragEventArgs args, bool isTimed)
        {
            if (_dragSource != null)
            {
                BELSATEC.ViewModels.Table table = _dragTarget.DragItem as BELSATEC.ViewModels.Table;
                if (table != null)
                {
                    // Measured in the drag surface's coordinates; origin is the target element's
                    // left edge there.
                    GeneralTransform gt = _dragTarget.Element.TransformToVisual(args.SurfaceElement);
                    Point origin = gt.Transform(new Point(0, 0));

                    // The current mouseposition
                    Point p = args.MouseEventArgs.GetPosition(args.SurfaceElement);
                    double x = origin.X;

                    TableColumn[] columns = table.OrderedVisibleColumns;
                    // Walks column widths until the pointer falls inside one. Example: widths 100,
                    // 80, 120 and the pointer 150 past origin skip column 0, so x becomes
                    // origin+100, and stop at column 1 because 50 is not above 80.
                    for (_targetColumnIndex = 0; (_targetColumnIndex < columns.Length) && ((p.X - x) > columns[_targetColumnIndex].ActualWidth); _targetColumnIndex++)
                    {
                        x += columns[_targetColumnIndex].ActualWidth;
                    }

                    if (_targetColumnIndex < columns.Length)
                    {
                        // Left half means insert before; otherwise the marker moves to the
                        // column's right edge. In the example 50 is not below 40, so insertion is
                        // after column 1, at origin+180.
                        if ((p.X - x) < (columns[_targetColumnIndex].ActualWidth / 2))
                        {
                            _insertBeforeTarget = true;
                        }
                        else
                        {
                            _insertBeforeTarget = false;
                            x += columns[_targetColumnIndex].ActualWidth;
                        }
                    }
                    else
                    {
                        // Past all columns x already equals the right edge of the last column.
                        _insertBeforeTarget = false;
                    }

                    // No insertion marker when the pointer is over the dragged column itself,
                    // whichever half it is in.
                    args.DragOperation.DragIndicator = _targetColumnIndex == (_dragSource.DragItem as TableColumn).OrderedVisibleIndex ? DragIndicator.None : DragIndicator.Insert;
                    // A zero-width vertical line at x spanning the full height of the surface.
                    args.DragOperation.InsertionBounds = new Rect(new Point(x, 0), new Point(x, args.SurfaceElement.ActualHeight));
                }
            }
        }

        public void Drop()
        {
            if (_dragSource != null)
            {
                BELSATEC.ViewModels.Table table = _dragTarget.DragItem as BELSATEC.ViewModels.Table;
                TableColumn dragColumn = _dragSource.DragItem as TableColumn;
                if (table != null)
                {
                    // Dropping on the column's own index does nothing; otherwise the table
                    // performs the move using the target index and side that Over last computed.
                    if (_targetColumnIndex != dragColumn.OrderedVisibleIndex)
                    {
                        table.MoveColumn(dragColumn, _targetColumnIndex, _insertBeforeTarget);
                    }
                }
            }
        }

        #endregion
    }
}
