/*
 * Shows an error in a modal ChildWindow, with the same fields and buttons as the inline error
 * control. Application keeps one instance, creates it on the first error and forwards each Show
 * call to it. When the server sends its next request, Application calls ResetError and drops the
 * reference, so a later error opens a fresh window. ShowError sets the visibility of the
 * diagnostic buttons and then opens the window.
 */
#region Using

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BELSATEC.Core;

#endregion Using

namespace BELSATEC
{
	/// <summary>
	/// Display an error message in a ChildWindow
	/// </summary>
	public partial class ErrorWindow : ChildWindow
	{
		#region Constructors

		/// <summary>
		/// Initializes the ErrorWindow object.
		/// </summary>
		public ErrorWindow()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Events

		private void Restart_Click(object sender, RoutedEventArgs e)
		{
			Server.Current.RestartPage();
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			Server.Current.RefreshPage();
		}

		private void AUITree_Click(object sender, RoutedEventArgs e)
		{
			Server.Current.ShowAUITree();
		}

		private void LogFile_Click(object sender, RoutedEventArgs e)
		{
			Server.Current.ShowLogFile();
		}

		private void GWCXAMLTree_Click(object sender, RoutedEventArgs e)
		{
			Server.Current.ShowGWCXAMLTree();
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			// If building the report or writing to the clipboard throws, for instance because
			// ItemsSource is not a non-empty string list, the exception is swallowed and the
			// clipboard is left alone.
			try
			{
				// The report joins sub-type lines with newlines and puts the three XAML message
				// parts together with nothing between them.
				String error = String.Format("\nBELSATEC for Silverlight - {0}\n\nStart URI:   {1}\nCurrent URI: {2}\n\nError type: {3}\n\nError sub-type:\n{4}\n\nXAML Message:\n{5}\n\nStack trace:\n{6}\n",
					Server.Current.ServerVersion,
					Server.Current.AbsoluteURIToHost(Frame.Current.Data.RestartURL),
					Server.Current.AbsoluteURIToHost(Frame.Current.Data.URL),
					this.ErrorType.Text,
					(ErrorSubType.ItemsSource as System.Collections.Generic.List<string>).Aggregate((r, m) => r + '\n' + m),
					String.Format("{0}{1}{2}", MessageFirstPart.Text, MessageErrorLocationPart.Text, MessageLastPart.Text),
					StackTrace.Text);
				Clipboard.SetText(error);
			}
			catch (System.Exception)
			{

			}

		}

		#endregion Events

		#region Methods

		internal void ResetError()
		{
			// Setting DialogResult closes the ChildWindow before its fields are blanked.
			DialogResult = false;
			this.ErrorType.Text = String.Empty;
			this.ErrorSubType.ItemsSource = String.Empty;
			this.MessageFirstPart.Text = String.Empty;
			this.MessageErrorLocationPart.Text = String.Empty;
			this.MessageLastPart.Text = String.Empty;
			this.StackTrace.Text = String.Empty;
		}

		private void ShowError()
		{
			// The diagnostic buttons need both an instantiated Frame and development data;
			// otherwise they are collapsed.
			this.AUITree.Visibility = this.LogFile.Visibility = this.GWCXAMLTree.Visibility = Frame.IsInstanciated &&
				Frame.Current.Data.IsDevelopment ? Visibility.Visible : Visibility.Collapsed;
			Show();
		}

		internal void ShowNetworkError(int status, String statusText)
		{
			this.ErrorType.Text = "Network Error";
			this.ErrorSubType.ItemsSource = new System.Collections.Generic.List<string>()
			{
				String.Format("{0} - {1}", status, statusText)
			};

			ShowError();
		}

		internal void ShowXamlError(System.Collections.Generic.List<string> messages,
			string firstPart, string errorPart, string lastPart, string stackTrace)
		{
			this.ErrorType.Text = "Xaml Parser Error";
			this.ErrorSubType.ItemsSource = messages;
			MessageFirstPart.Text = firstPart;
			MessageErrorLocationPart.Text = errorPart;
			MessageLastPart.Text = lastPart;
			StackTrace.Text = stackTrace;

			ShowError();
		}

		internal void ShowGenericError(string errorType, string errorSubType,
			System.Collections.Generic.List<string> messages, string stackTrace)
		{
			ErrorType.Text = errorType;
			// errorSubType goes first in the caller's list, so a sub-type "X" with messages ["a"]
			// is displayed as "X" then "a".
			if (errorSubType != null) messages.Insert(0, errorSubType);
			ErrorSubType.ItemsSource = messages;
			if (stackTrace != null)
			{
				StackTrace.Visibility = Visibility.Visible;
				StackTrace.Text = stackTrace;
			}

			ShowError();
		}

		#endregion Methods
	}
}
