namespace BELSATEC.Components.DragDrop
{
	/// <summary>
	/// Determines how a drag operation will display
	/// </summary>
	public enum DragIndicator
	{
		/// <summary>
		/// No drop indicator.
		/// </summary>
		None = 0,

		/// <summary>
		/// A drop indicator that displays an insert-like effect.
		/// </summary>
		Insert = 1,

		/// <summary>
		/// A drop indicator that displays as a non-insert, like an overlapping operation.
		/// </summary>
		Overlap = 2
	}
}
