#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices.Automation;
using System.IO.IsolatedStorage;
using BELSATEC.Core;
using System.Windows.Browser;
using System.Text;

#endregion using

namespace BELSATEC
{
	/// <summary>
	/// Implements a BELSATEC application used to display the UI obtained 
	/// from a specified url endpoint.
	/// </summary>
	public partial class Application : System.Windows.Application, 
		ApplicationHandler, FrameHandler, ErrorHandler, FrontCallHandler
	{
		#region Fields

		private Window _mainWindow;
		private ErrorWindow _errorWindow;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes the Application object.
		/// </summary>
		public Application()
		{
			// Handlers are wired before InitializeComponent so no application event raised during
			// start-up is missed.
			Startup += Application_Startup;
			Exit += Application_Exit;
			UnhandledException += Application_UnhandledException;
			this.InstallStateChanged += Application_InstallStateChanged;
			InitializeComponent();
			// In the browser the plug-in takes keyboard focus at once and the page script can
			// reach the "Bridge" object; out of browser there is no HTML page to use.
			if (!IsRunningOutOfBrowser)
			{
				HtmlPage.Plugin.Focus();
				HtmlHostBridge.Register();
			}
			// Every new request clears the error window, so an error stays visible only until the
			// next exchange with the server.
			Server.Current.RequestSent += Server_RequestSent;
		}
		#endregion Constructors

		#region Events

		/// <summary>
		/// The start address is kept in isolated storage at install time, because an installed copy
		/// runs with no host page to read it from.
		/// </summary>
		private void Application_InstallStateChanged(object sender, EventArgs e)
		{
			if (IsolatedStorageFile.IsEnabled)
			{
				if (this.InstallState == InstallState.Installed)
				{
					// A start address still stored from an earlier install is replaced.
					IsolatedStorageSettings.ApplicationSettings["URI"] = Server.Current.AbsoluteURIToHost(String.Empty);
					IsolatedStorageSettings.ApplicationSettings.Save();
				}
				else if (this.InstallState == InstallState.NotInstalled)
				{
					IsolatedStorageSettings.ApplicationSettings.Remove("URI");
					IsolatedStorageSettings.ApplicationSettings.Save();
				}
			}
			else if (this.InstallState == InstallState.Installing)
			{
				MessageBox.Show("Application storage is disabled!\nIt must be enabled in order to install a BELSATEC application onto this computer.",
					"BELSATEC Application",
					MessageBoxButton.OK);
			}
		}

		/// <summary>
		/// Handle Startup event.
		/// Describes an application event that occurs after the application is initialized 
		/// and before the application's main window loads. Use this event to set application state 
		/// and install the root visual for the UI that is hosted by this Silverlight instance.
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Not used</param>
		void Application_Startup(object sender, StartupEventArgs e)
		{
			// Load the main control
			RootVisual = new Page();
			// In the browser the host page address is the start address; out of browser it must
			// come from the value stored at install time.
			if (!IsRunningOutOfBrowser)
			{
				Server.Current.StartupApplication(HtmlPage.Document.DocumentUri);
			}
			else 
			{
				Uri uri;

				// With storage disabled or no stored "URI", nothing is started and only a message
				// is shown.
				if (IsolatedStorageFile.IsEnabled && 
					IsolatedStorageSettings.ApplicationSettings.TryGetValue<Uri>("URI", out uri))
				{
					Server.Current.StartupApplication(uri);
					// Only an out-of-browser start hooks window closing, so only that case can ask
					// before leaving a live session.
					this._mainWindow = MainWindow;
					this._mainWindow.Closing += new EventHandler<ClosingEventArgs>(MainWindow_Closing);
				}
				else
				{
					MessageBox.Show("The start URI of this application has not been found! Please, install the application again.",
						"BELSATEC Application",
						MessageBoxButton.OK);
				}
			}
		}

		/// <summary>
		/// Handle Exit event.
		/// Describes an application event that occurs when the application environment is 
		/// going to shut down.
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Not used</param>
		void Application_Exit(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Handle UnhandledException event.
		/// Describes an application event that occurs when an unhandled exception is present and 
		/// the application dispatcher is attempting to return control to the host operating system.
		/// </summary>
		/// <param name="sender">Not used</param>
		/// <param name="e">Exception details</param>
		void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			// Every unhandled exception goes to the error window and is marked handled, so the
			// plug-in keeps running instead of being torn down.
			ShowGenericError(e.ExceptionObject.GetType().FullName, null,
				Server.Current.BuildExceptionMessageList(e.ExceptionObject), e.ExceptionObject.StackTrace);
			// Mark the exception as Handled 
			e.Handled = true;
		}

		private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
		{
			try
			{
				String errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
				// Escapes the text so it fits inside a double-quoted script string: backslashes
				// are doubled first, double quotes become single quotes, and each line-break form
				// becomes a literal \n.
				errorMsg = errorMsg.Replace(@"\", @"\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\n", @"\n").Replace("\r", @"\n");
				HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
			}
			catch (Exception)
			{

			}
		}

		private void MainWindow_Closing(object sender, ClosingEventArgs e)
		{
			if (Frame.Current != null)
			{
				if (Frame.Current.Data != null)
				{
					// Closing asks for confirmation only while the session is alive; choosing
					// Cancel keeps the window open.
					if (Frame.Current.Data.IsAlive)
					{
						e.Cancel = MessageBox.Show("The application is still running.\n" +
							"If you leave now, some data may be lost.\n" +
							"Please use the application user interface to exit the application before navigating away from this page.",
							"BELSATEC Application",
							MessageBoxButton.OKCancel) == MessageBoxResult.Cancel;
					}
				}
			}
		}

		private void Server_RequestSent(object sender, EventArgs e)
		{
			// Reset error
			if (this._errorWindow != null)
			{
				this._errorWindow.ResetError();
				this._errorWindow = null;
			}
		}

		#endregion Events

		#region ApplicationHandler Members

		/// <summary>
		/// Open a Web page.
		/// </summary>
		/// <param name="uri">The Uri to the Web page you want to open.</param>
		/// <param name="target">_blank or _self</param>
		/// <returns>True if successful</returns>
		public Boolean Navigate(Uri uri, String target = "_blank")
		{
			// In the browser the page navigates itself, and any scheme or relative address is
			// passed on.
			if (!Application.Current.IsRunningOutOfBrowser)
			{
				HtmlPage.Window.Navigate(uri, target);

				return true;
			}

			// Out of browser, pages open through shell automation, which needs elevated trust;
			// only absolute http, https and mailto addresses are opened, anything else returns
			// false.
			if (AutomationFactory.IsAvailable && uri.IsAbsoluteUri && IsWebUri(uri))
			{
				dynamic shell = AutomationFactory.CreateObject("Shell.Application");
				shell.ShellExecute(uri.AbsoluteUri);

				return true;
			}

			return false;
		}

		private static Boolean IsWebUri(Uri uri)
		{
			String scheme = uri.Scheme.ToLowerInvariant();

			return scheme == "http" || scheme == "https" || scheme == "mailto";
		}

		/// <summary>
		/// Inform the host application that the BELSATEC Application is finished
		/// </summary>
		public void Closed()
		{
			// After an error end the host stays open, so the error window can still be read.
			if (!Frame.Current.Data.HasEndedOnError)
			{
				if (!IsRunningOutOfBrowser)
				{
					Action action = () =>
						{
							if (HtmlPage.Window.GetProperty("closeHostWindow") != null) HtmlPage.Window.Invoke("closeHostWindow");
						};

					// Deferred through the dispatcher so the script that closes the host window
					// runs after the current call has returned; it is only invoked when the page
					// defines it.
					this.RootVisual.Dispatcher.BeginInvoke(action);
				}
				else
				{
					this.MainWindow.Close();
				}
			}
		}

		#endregion ApplicationHandler Members

		#region FrameHandler Members

		/// <summary>
		/// Return the Silverlight Application disctionary of RESOURCE keys and STRING value containing namespace declarations
		/// </summary>
		public IDictionary<object, object> NamespaceDeclarations()
		{
			// Returns null when the resource is missing or is not a dictionary of the expected
			// type.
			if (!Resources.Contains("NamespaceDeclarations"))
			{
				return null;
			}

			return Resources["NamespaceDeclarations"] as IDictionary<object, object>;
		}

		/// <summary>
		/// Attach a Frame object to the host window to display the XAML UI.
		/// </summary>
		/// <param name="frame">The object to attach in the host window</param>
		public void Attach(Frame frame)
		{
			(RootVisual as Page).FrameHolder.Content = frame;
		}

		/// <summary>
		/// Detach the Frame object from host
		/// and released it
		/// </summary>
		public void Detach()
		{
			(RootVisual as Page).FrameHolder.Content = null;
		}

		#endregion FrameHandler Members

		#region ErrorHandler Members

		/// <summary>
		/// Show an network error detected bu the host (HTTP 404 Not Found, for instance)
		/// </summary>
		/// <param name="status">The status code</param>
		/// <param name="statusText">The status message</param>
		public void ShowNetworkError(int status, string statusText)
		{
			// Generate a unique error window if errors occur
			if (this._errorWindow == null)
			{
				// One error window is shared by all errors until the next request resets it; a
				// later error overwrites the shown content.
				this._errorWindow = new ErrorWindow();
			}

			this._errorWindow.ShowNetworkError(status, statusText);
		}

		/// <summary>
		/// Show an error from the XAML parser encountered when loading
		/// a specified svc Uri as a XAML document.
		/// </summary>
		/// <param name="messages">Xaml error messages</param>
		/// <param name="firstPart">First part of the error location message</param>
		/// <param name="errorPart">The error location part of the message</param>
		/// <param name="lastPart">Last part of the error location message</param>
		/// <param name="stackTrace">The stack trace of the error</param>
		public void ShowXamlError(List<string> messages, string firstPart, string errorPart, string lastPart, string stackTrace)
		{
			// Generate a unique error window if errors occur
			if (this._errorWindow == null)
			{
				this._errorWindow = new ErrorWindow();
			}

			this._errorWindow.ShowXamlError(messages, firstPart, errorPart, lastPart, stackTrace);
		}

		public void ShowGenericError(string errorType, string errorSubType, List<string> messages, string stackTrace)
		{
			// Generate a unique error window if errors occur
			if (this._errorWindow == null)
			{
				this._errorWindow = new ErrorWindow();
			}

			this._errorWindow.ShowGenericError(errorType, errorSubType, messages, stackTrace);
		}

		#endregion ErrorHandler Members

		#region FrontCallHandler MEmbers

		/// <summary>
		/// Module and function names are matched without regard to case, and the lowered names are
		/// written back into fc. Unknown functions return UnknownFunction and unknown modules
		/// UnknownModule.
		/// </summary>
		public FrontCallResult Execute(FrontCall fc, out object[] returnValues)
		{
			returnValues = null;
			fc.Module = fc.Module.ToLower();
			fc.Function = fc.Function.ToLower();

			// ------------------
			// *** Standard *** 
			// ------------------
			if (fc.Module == "standard")
			{
				if (fc.Function == "launchurl")
				{
					// launchurl takes the address and an optional mode; only "replace" opens in
					// the same window, anything else opens a new one. The Navigate result is
					// ignored, so Success is returned even when nothing opened.
					if ((fc.Parameters.Count >= 1) && (fc.Parameters.Count <= 2))
					{
						String target = "_blank";

						if (fc.Parameters.Count == 2 && fc.Parameters[1].Value == "replace")
							target = "_self";
						Uri uri = new Uri(fc.Parameters[0].Value, UriKind.RelativeOrAbsolute);
						Navigate(uri, target);
						return FrontCallResult.Success;
					}
					return FrontCallResult.BadArguments;
				}
				else if (fc.Function == "feinfo")
				{
					if (fc.Parameters.Count == 1)
					{
						String info = fc.Parameters[0].Value;

						// Screen resolution and browser name are read only in the browser; in
						// other cases, and for any other key, "Not Implemented" is returned, still
						// with Success.
						if (info == "screenresolution" && 
							!IsRunningOutOfBrowser && HtmlPage.Window != null)
						{
							returnValues = new Object[1]
							{
								String.Format("{0}x{1}",
									(HtmlPage.Window.GetProperty("screen") as ScriptObject).GetProperty("width"),
									(HtmlPage.Window.GetProperty("screen") as ScriptObject).GetProperty("height"))
							};

							return FrontCallResult.Success;
						}
						else if (info == "numscreens")
						{
							returnValues = new Object[1]
							{
								"1"
							};

							return FrontCallResult.Success;
						}
						else if (info == "browsername" &&
							!IsRunningOutOfBrowser && HtmlPage.Window != null)
						{
							returnValues = new Object[1]
							{
								String.Format("{0}",
									(HtmlPage.Window.GetProperty("navigator") as ScriptObject).GetProperty("appName"))
							};

							return FrontCallResult.Success;
						}

						returnValues = new Object[1]
						{
							"Not Implemented"
						};

						return FrontCallResult.Success;
					}
					return FrontCallResult.BadArguments;
				}
				else if (fc.Function == "execute")
				{
					// The functions below answer with fixed placeholder values and do nothing on
					// the client.
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success;;
				}
				else if (fc.Function == "shellexec")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "getenv")
				{
					returnValues = new Object[1]
					{
						String.Empty
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "getwindowid")
				{
					returnValues = new Object[1]
					{
						String.Empty
					};

					return FrontCallResult.Success;
				}
				else if (fc.Function == "opendir")
				{
					returnValues = new Object[1]
					{
						String.Empty
					};

					return FrontCallResult.Success;
				}
				else if (fc.Function == "openfile")
				{
					returnValues = new Object[1]
					{
						String.Empty
					};

					return FrontCallResult.Success;
				}
				else if (fc.Function == "savefile")
				{
					returnValues = new Object[1]
					{
						String.Empty
					};

					return FrontCallResult.Success;
				}
				else if (fc.Function == "cbclear")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "cbset")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "cbget")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "cbadd")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else if (fc.Function == "cbpaste")
				{
					returnValues = new Object[1]
					{
						0
					};

					return FrontCallResult.Success; ;
				}
				else
					if (fc.Function == "mdclose")
						return FrontCallResult.Deferred;
					else
						if (fc.Function == "hardcopy")
							return FrontCallResult.NotAvailable;

				// if function is not found, return failure
				return FrontCallResult.UnknownFunction;
			}
			// --------------------
			// *** UNSOLICITED ***
			//---------------------
			else
			if (fc.Module == "ucq")
			{
				if (fc.Function == "sendevents")
				{
					// An empty or missing event payload still returns Success without sending
					// anything.
					if (fc.Parameters.Count > 0 && !String.IsNullOrEmpty(fc.Parameters[0].Value))
					{
						HTTPRequest req = new HTTPRequest(new Uri(@"http://127.0.0.1:9090", UriKind.Absolute));

						req.Headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
						req.Method = "POST";

						String title = IsRunningOutOfBrowser ? String.Empty : HtmlPage.Document.GetProperty("title") as String;
			
						// The body is the page title in a TARGET tag, then the payload, ending
						// with a blank line; out of browser the title is empty.
						req.Post(Encoding.UTF8.GetBytes(String.Format("<TARGET:{0}>{1}\n\n", title, fc.Parameters[0].Value)));
					}

					return FrontCallResult.Success;
				}

				// if function is not found, return failure
				return FrontCallResult.UnknownFunction;
			}

			// if module is not found, return failure
			return FrontCallResult.UnknownModule;
		}
		#endregion
	}
}
