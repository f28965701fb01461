namespace BELSATEC.Components
{
    /// <summary>
    /// Indicates the state of a menu item in a menu.
    /// </summary>
	public enum MenuItemState
	{
        /// <summary>
        /// Not in any state.
        /// </summary>
        None = 0,

        /// <summary>
        /// Not selected.
        /// </summary>
        Normal,

        /// <summary>
        /// Mouse is over the header.
        /// </summary>
        HeaderSelected,

        /// <summary>
        /// Mouse is over the content area.
        /// </summary>
        ContentVisible,

        /// <summary>
        /// Mouse is over one of the ancestors of the header or within one
        /// of the ancestors of the header and not inside this item.
        /// </summary>
        DescendantVisible
	}
}
