#region Using

using System;
using System.Windows;
using System.Windows.Browser;
using BELSATEC.Core;

#endregion Using

namespace BELSATEC
{
	/// <summary>
	/// Communication link between the Application and
	/// the host control
	/// </summary>
	public class HtmlHostBridge
	{
		#region Fields

		private static HtmlHostBridge _instance;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Exposes the single instance to page script under the name "Bridge"; only called when
		/// running in the browser.
		/// </summary>
		internal static void Register()
		{			
			HtmlPage.RegisterScriptableObject("Bridge", Current);
		}

		#endregion Constructors

		#region Properties

		internal static HtmlHostBridge Current
		{
			get
			{
				if (_instance == null)
				{
					_instance = new HtmlHostBridge();
				}
				return _instance;
			}
		}

		private HtmlHostBridge()
		{

		}

		/// <summary>
		/// Detect if the communication channel is still active
		/// </summary>
		[ScriptableMember()]
		public Boolean IsAlive
		{
			get
			{
				// False before any frame exists or while it has no data, so page script can call
				// it at any time.
				return Frame.IsInstanciated && Frame.Current.Data != null && Frame.Current.Data.IsAlive;
			}
		}

		#endregion Properties
	}
}
