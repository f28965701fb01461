namespace BELSATEC.Components
{
    /// <summary>
    /// Interaction state for table rows.
    /// </summary>
    /// <remarks>
    /// These values have special effects over the visiblity of a row.
    /// The RowNone, RowNormal, RowDisabled determines if a row is
    /// shown in the logical order. If the row is out of order, then
    /// a RowDimmed state is appeneded.
    /// </remarks>
    public enum TableRowState
    {
        /// <summary>
        /// No state.
        /// </summary>
        RowNone = 0,

        /// <summary>
        /// A normal row tha is also valid.
        /// </summary>
        RowNormal = 1 << 0,

        /// <summary>
        /// A row that should not be modifiable.
        /// </summary>
        RowDisabled = 1 << 1,

        /// <summary>
        /// A row that is displayed out of order.
        /// </summary>
        RowDimmed = 1 << 2,

        /// <summary>
        /// A row that is selected.
        /// </summary>
        RowSelected = 1 << 3,

        /// <summary>
        /// A row that is currently being modified.
        /// </summary>
        RowCurrent = 1 << 4,

        /// <summary>
        /// A row that has the mouse over it.
        /// </summary>
        RowMouseOver = 1 << 5,

        /// <summary>
        /// A disabled and selected row.
        /// </summary>
        RowSelectedDisabled = RowSelected | RowDisabled,

        /// <summary>
        /// A selected row that also has the mouse over it.
        /// </summary>
        RowSelectedMouseOver = RowSelected | RowMouseOver,

        /// <summary>
        /// A row that is current and selected.
        /// </summary>
        RowSelectedCurrent = RowSelected | RowCurrent,

        /// <summary>
        /// A current row that has the mouse over it.
        /// </summary>
        RowCurrentMouseOver = RowCurrent | RowMouseOver,

        /// <summary>
        /// A current and selected row that has the mouse over it.
        /// </summary>
        RowSelectedCurrentMouseOver = RowSelected | RowCurrent | RowMouseOver,
    }
}
