namespace BELSATEC.Components
{
    /// <summary>
    /// Mapping events for MenuItemState.
    /// </summary>
	public enum MenuItemEvent
	{
        /// <summary>
        /// No associated event.
        /// </summary>
		None            = 0,
        
        /// <summary>
        /// Returned the the normal operational state.
        /// </summary>
		Reset           = 1,

        /// <summary>
        /// The mouse has entered the window.
        /// </summary>
		ContentOpen     = 2,

        /// <summary>
        /// The mouse has left the window.
        /// </summary>
		ContentClose    = 3,

        /// <summary>
        /// The mouse has entered the header.
        /// </summary>
		HeaderEnter     = 4,

        /// <summary>
        /// The mouse has left the header.
        /// </summary>
		HeaderLeave     = 5,
        
        /// <summary>
        /// The mouse has entered the content.
        /// </summary>
		ContentEnter    = 6,

        /// <summary>
        /// The mouse has left the content.
        /// </summary>
		ContentLeave    = 7,
        
        /// <summary>
        /// The mouse has entered a descendant.
        /// </summary>
		DescendantEnter = 8,
        
        /// <summary>
        /// The mouse has left a descendant.
        /// </summary>
		DescendantLeave = 9
	}
}
