namespace BELSATEC.Components
{
    /// <summary>
    /// Interaction state for table cells.
    /// </summary>
    public enum TableCellState
    {
        /// <summary>
        /// No state.
        /// </summary>
        CellNone = 0,

        /// <summary>
        /// A normal cell.
        /// </summary>
        CellNormal = 1 << 0,

        /// <summary>
        /// A cell that has the cursor over it.
        /// </summary>
        CellMouseOver = 1 << 1,

        /// <summary>
        /// A cell that has the focus.
        /// </summary>
        CellFocused = 3
    }
}
