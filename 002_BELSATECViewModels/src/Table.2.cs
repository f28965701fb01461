namespace BELSATEC.ViewModels
{
	#region RowContentVisibility

	public enum RowContentVisibility
	{
		Visible,
		Collapsed,
		Dimmed
	}
	#endregion

	/// <summary>
	/// Bit values. Each Initial value adds the next bit to its base, e.g. AllInitial 0x03 = All
	/// 0x01 | 0x02, and CanGrowInitial 0x30 = CanGrow 0x10 | 0x20.
	/// </summary>
	public enum SizePolicy
	{
		All = 0x01,
		AllInitial = 0x03,
		CanShrink = 0x04,
		CanShrinkInitial = 0x0C,
		CanGrow = 0x10,
		CanGrowInitial = 0x30,
		Fixed = 0x40
	}

	#region SortOrder

	public enum SortOrder
	{
		None,
		Ascending,
		Descending,
	}
	#endregion

	#region TableLinesVisibility

	public enum TableLinesVisibility
	{
		None,
		Horizontal,
		Vertical,
		All
	}
	#endregion
	
	#region FieldSelection

	public enum FieldSelection
	{
		Unselectable, 
		Selectable, 
		Selected, 
		Focused
	}
	#endregion

}
