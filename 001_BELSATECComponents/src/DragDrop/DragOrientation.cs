namespace BELSATEC.Components.DragDrop
{
	/// <summary>
	/// Enumerates the different orientations of a drag and drop screen.
	/// </summary>
	public enum DragOrientation
	{
		/// <summary>
		/// Both horizontal and vertical orientation (i.e. any side).
		/// </summary>
		Both = 0,

		/// <summary>
		/// Horizontal orientation (i.e. left and right side only).
		/// </summary>
		Horizontal = 1,

		/// <summary>
		/// Vertical orientation (i.e. top and bottom only).
		/// </summary>
		Vertical = 2
	}
}
