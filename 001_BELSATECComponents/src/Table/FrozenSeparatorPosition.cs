namespace BELSATEC.Components.Table
{
    /// <summary>
    /// Indicates which side is used to report the visible frozen column count.
    /// </summary>
    public enum FrozenSeparatorPosition
    {
        /// <summary>
        /// Freeze at the left.
        /// </summary>
        Left,

        /// <summary>
        /// Freeze at the right.
        /// </summary>
        Right,
    }
}
