namespace BELSATEC.Components.Layout
{
    /// <summary>
    /// Determines the layout rule that should be used to place items (cells) in
    /// a container (such as a LayoutGrid or <see cref="LayoutRuleControl" />).
    /// </summary>
	public enum LayoutRule
    {
        /// <summary>
        /// Use a grid rule to determine where each child should lay (grid like).
        /// </summary>
		Grid = 0,

        /// <summary>
        /// Items are placed in cells from left to right, like text.
        /// </summary>
		Horizontal,

        /// <summary>
        /// Items are placed in cells from top to bottom.
        /// </summary>
		Vertical
	}
}
