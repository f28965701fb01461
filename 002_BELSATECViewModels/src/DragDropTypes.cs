namespace BELSATEC.ViewModels
{
	#region DragDropEvent

	/// <summary>
	/// Stage of a drag-and-drop gesture; None is the default.
	/// </summary>
	public enum DragDropEvent
	{
		None,
		Start,
		Enter,
		Over,
		Drop,
		Leave,
		Finished
	}

	#endregion

	#region DragDropInsertion

	/// <summary>
	/// Where a dropped item goes relative to the target item.
	/// </summary>
	public enum DragDropInsertion
	{
		None,
		Before,
		Child,
		After
	}

	#endregion

	#region DragDropFeedback

	/// <summary>
	/// Options for providing feedback on drag drop events.
	/// </summary>
	public enum DragDropFeedback
	{
		/// <summary>
		/// No feedback.
		/// </summary>
		None = 0,

		/// <summary>
		/// Indicates insertion position.
		/// </summary>
		Insert = 0x0001,

		/// <summary>
		/// Highlight drag selection.
		/// </summary>
		Select = 0x0002,

		/// <summary>
		/// Provide complete feedback.
		/// </summary>
		All = (Insert | Select)
	}
	#endregion

	#region DragDropOperation

	/// <summary>
	/// What a drop does with the item; None is the default.
	/// </summary>
	public enum DragDropOperation
	{
		None,
		Move,
		Copy
	}
	#endregion
}
