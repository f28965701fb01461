namespace BELSATEC.Components
{
    /// <summary>
    /// This enumeration be used to control where the popup should try and position the popup by default.
    /// </summary>
    public enum PopupPosition
    {
        /// <summary>
        /// Position at origin.
        /// </summary>
        Origin = 0,

        /// <summary>
        /// Position at the left.
        /// </summary>
        Left,

        /// <summary>
        /// Position at the top.
        /// </summary>
        Top,

        /// <summary>
        /// Position at the right.
        /// </summary>
        Right,

        /// <summary>
        /// Position at the bottom.
        /// </summary>
        Bottom
    }

    /// <summary>
    /// This enumeration be used to control how the popup is shifted from its position.
    /// </summary>
    public enum PopupShiftPosition
    {
        /// <summary>
        /// Fixed position.
        /// </summary>
        Fixed = 0,

        /// <summary>
        /// Automatic position.
        /// </summary>
        Auto,

        /// <summary>
        /// Position at the opposite side.
        /// </summary>
        OppositeSide
    }
}
