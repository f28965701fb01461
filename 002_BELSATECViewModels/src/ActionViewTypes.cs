using System;
using BELSATEC.ViewModels.ServerActions;

namespace BELSATEC.ViewModels
{
	/// <summary>
	/// How an action view lays out its text and icon; the four Text values place the text on one
	/// side of the icon.
	/// </summary>
	public enum ActionViewDisposition
	{
		/// <summary>
		/// Display text only for action views.
		/// </summary>
		TextOnly,
		
		/// <summary>
		/// Display action button icon only.
		/// </summary>
		ImageOnly,
		
		/// <summary>
		/// Display text left of action button icon.
		/// </summary>
		TextLeft,
		
		/// <summary>
		/// Display text above action button icon.
		/// </summary>
		TextTop,
		
		/// <summary>
		/// Display text right of action button icon.
		/// </summary>
		TextRight,
		
		/// <summary>
		/// Display text below action button icon.
		/// </summary>
		TextBottom
	}

	/// <summary>
	/// Kind of item in an action view. Action is zero, so it is the default for an unset field.
	/// </summary>
	public enum ActionViewItemType
	{
		/// <summary>
		/// Action view items are actions.
		/// </summary>
		Action = 0,

		/// <summary>
		/// Action view items are groups, within which actions may appear.
		/// </summary>
		Group,

		/// <summary>
		/// Action view items are line separators used to group actions or groups.
		/// </summary>
		Separator
	}
}
