namespace BELSATEC.Components.DragDrop
{
    using System.Windows;
    using BELSATEC.ViewModels;

    /// <summary>
    /// Hands the phases of a drag of table rows to a DragService, which sends them to the server:
    /// the dragged row's table DragID on Start and on Enter into another table, the target row's
    /// index in the array and the half of the row the pointer is over on Over and Drop.
    /// </summary>
    public class DragServiceHandler : DependencyObject, DragHandler
    {
        public const string DragServicePropertyName = "DragService";

        public static readonly DependencyProperty DragServiceProperty = DependencyProperty.Register(
            DragServicePropertyName, typeof(DragService), typeof(DragServiceHandler), null);

        /// <summary>
        /// Set only while a row whose drag is enabled is dragged; the other callbacks do nothing
        /// without it.
        /// </summary>
        private string _dragID;
        private DragTarget _dragTarget;
        private Table _targetTable;
        private int _targetIndex;
        private DragDropInsertion _insertion;

        public DragService DragService
        {
            get { return (DragService)GetValue(DragServiceProperty); }
            set { SetValue(DragServiceProperty, value); }
        }

        private DragDropOperation Operation
        {
            get { return DragService.CanMove ? DragDropOperation.Move : DragDropOperation.Copy; }
        }

        public void Start(DragSource dragSource)
        {
            var row = dragSource.DragItem as TableRow;
            _dragID = DragService != null && row != null && row.IsDragEnabled ? row.Table.DragID : null;
            if (_dragID != null)
                DragService.Start(_dragID);
        }

        public void Finished()
        {
            if (_dragID != null)
                DragService.Finished();
            _dragID = null;
            _dragTarget = null;
            _targetTable = null;
        }

        /// <summary>
        /// The surface enters the target under the pointer on every move; only a change of the
        /// table under it leaves the old table and enters the new one.
        /// </summary>
        public void Enter(DragTarget dragTarget)
        {
            var row = dragTarget != null ? dragTarget.DragItem as TableRow : null;
            var table = row != null ? row.Table : null;
            _dragTarget = dragTarget;
            if (_dragID == null || table == _targetTable)
                return;
            if (_targetTable != null)
                DragService.Leave(_dragID);
            _targetTable = table;
            if (_targetTable != null)
                DragService.Enter(_dragID, Operation);
        }

        /// <summary>
        /// The timed repeats of a resting pointer tell the server nothing new.
        /// </summary>
        public void Over(DragEventArgs args, bool isTimed = false)
        {
            var row = _dragTarget != null ? _dragTarget.DragItem as TableRow : null;
            if (_dragID != null && row != null && !isTimed)
            {
                // The upper half of a row inserts before it, the lower half after it.
                _targetIndex = row.Table.ArrayOffset + row.Table.Rows.IndexOf(row);
                _insertion = args.MouseEventArgs.GetPosition(_dragTarget.Element).Y < _dragTarget.Element.ActualHeight / 2 ? DragDropInsertion.Before : DragDropInsertion.After;
                args.DragOperation.DragIndicator = DragIndicator.Insert;
                DragService.Over(_targetIndex, Operation, _insertion);
            }
        }

        public void Drop()
        {
            if (_dragID != null && _dragTarget != null && _dragTarget.DragItem is TableRow)
                DragService.Drop(_targetIndex, Operation, _insertion);
        }
    }
}
