namespace BELSATEC.ViewModels
{
	/// <summary>
	/// None is zero, so a field that is never set means no explicit alignment.
	/// </summary>
	public enum Justification
	{
		/// <summary>
		/// No explict justification is needed. This is typically associated with controls other than text edits.
		/// </summary>
		None = 0,

		/// <summary>
		/// Left alignment, or default alignment for textual controls.
		/// </summary>
		Left,

		/// <summary>
		/// Centered text.
		/// </summary>
		Center,

		/// <summary>
		/// Right alignment or numeric default alignment for TextEdits.
		/// </summary>
		Right
	}
}
