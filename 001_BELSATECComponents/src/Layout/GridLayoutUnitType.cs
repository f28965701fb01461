namespace BELSATEC.Components.Layout
{
    /// <summary>
    /// Determines the unit type.
    /// </summary>
    /// <remarks>Values are integers so that they may be used to make more complicated
    /// enumerations if need be.</remarks>
	public enum GridLayoutUnitType : int
	{
		/// <summary>
		/// Automatic (default) unit for the column/row.
		/// </summary>
		Auto = 0,

        /// <summary>
        /// Associate the column/row with the parent container to handle sizing
        /// (like a custom autosizing mechanism).
        /// </summary>
        Container = 1,

        /// <summary>
        /// Specifies the length of the column/row will be set to the specfied
        /// size in (display) pixels.
        /// </summary>
		Pixel = 2,

        /// <summary>
        /// Specifies the length is to be computed after the Auto and Pixel
        /// lengths have been computed. The length is computed as the remaining
        /// space (divided by the total star count) up to each star's max.
        /// </summary>
		Star = 3
	}
}
