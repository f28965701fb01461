/*
 * Subclass of the framework ContentControl whose DefaultStyleKey makes its default style be looked
 * up under this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BELSATEC.Components
{
	public class ContentControl : System.Windows.Controls.ContentControl
	{
		public ContentControl()
		{
			this.DefaultStyleKey = typeof(ContentControl);
		}
	}
}
