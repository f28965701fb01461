/*
 * Drives all traffic between the client UI and its host through one shared instance.
 * StartupApplication sends the first request, and a 200 response is loaded through
 * ServerContentLoader before FinishUIUpdating decides the next step. That step can run a front
 * call and post its result, send a processing ping, post waiting user data, or unlock the UI. User
 * input reaches the server when DataCollecting subscribers fill a list that SendData posts.
 * _isRequestPending blocks overlapping posts, and IsUIInteractive goes false on each send and true
 * when the UI may be used again. A one-shot keep-alive timer is armed on each change to
 * interactive, sends a GET to KAURL before the UA timeout, and is dropped when a regular request
 * goes out.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Markup;

namespace BELSATEC.Core
{
	public partial class Server : DependencyObject
	{
		/// <summary>
		/// This is the body posted by SendProcessingSignal while the frame reports that it is still
		/// processing.
		/// </summary>
		private const String ProcessingPing = "t";
		/// <summary>
		/// The instance is created eagerly, and the constructor is private, so Current returns the
		/// same object for the whole run.
		/// </summary>
		private static Server _instance = new Server();
		public static Server Current { get { return _instance; } }

		private String _sentData = String.Empty;
		private Boolean _isRequestPending;

		private Server()
		{
			// The flag starts as pending, so PostData sends nothing until the first loaded
			// document reaches FinishUIUpdating, which clears it.
			_isRequestPending = true;
		}

		private Uri HostURI { get; set; }
		/// <summary>
		/// Resolves path against HostURI. When Uri.TryCreate fails, the result is null and callers
		/// receive null.
		/// </summary>
		public Uri AbsoluteURIToHost(String path)
		{
			Uri fullURI;
			Uri.TryCreate(HostURI, path, out fullURI);
			return fullURI;
		}
		public Uri AbsoluteURIToHost(Uri path)
		{
			Uri fullURI;
			Uri.TryCreate(HostURI, path, out fullURI);
			return fullURI;
		}

		/// <summary>
		/// The navigation is handed to the application only when it implements ApplicationHandler.
		/// Otherwise the method returns false and does nothing.
		/// </summary>
		private Boolean Navigate(Uri uri, String target = "_blank")
		{
			ApplicationHandler ah = Application.Current as ApplicationHandler;
			if (ah != null)
				return ah.Navigate(uri, target);
			return false;
		}

		private Boolean IsRequestPending { get { return _isRequestPending; } }
		public event EventHandler UIUpdated;
		public event EventHandler RequestSent;

		private void NotifyRequestSent()
		{
			// Every outgoing request locks the UI. Only the later change back to true raises
			// UIInteractive.
			IsUIInteractive = false;
			if (RequestSent != null)
				RequestSent(this, EventArgs.Empty);
		}

		public delegate void DataCollectingEventHandler(Object sender, DataCollectingArgs e);
		public delegate void DataSentHandler(Object sender, DataSentArgs e);
		public event DataCollectingEventHandler DataCollecting;

		public void SendInterruptSignal()
		{
			// Only one interrupt request is in flight at a time. The response handler clears the
			// field, so repeated calls while waiting send nothing.
			if (_InterruptRequest == null)
			{
				_InterruptRequest = new HTTPRequest(AbsoluteURIToHost(Frame.Current.Data.InterruptURL));
				_InterruptRequest.HTTPResponse += Interrupt_HTTPResponse;
				_InterruptRequest.Get();
			}
		}

		private HTTPRequest _InterruptRequest;

		private void Interrupt_HTTPResponse(Object sender, HTTPRequest.HTTPResponseArgs e)
		{
			e.HTTPRequest.HTTPResponse -= Interrupt_HTTPResponse;
			_InterruptRequest = null;
			switch (e.Status)
			{
				case 204: // Interrupt signal successfully sent
				default:
					break;
			}
		}

		private System.Threading.Timer _KATimer = null;
		private HTTPRequest _KARequest = null;

		/// <summary>
		/// Each time the UI becomes interactive while the frame is alive, the timer is armed, and
		/// the next RequestSent is watched so the keep-alive can be cancelled.
		/// </summary>
		private void KATimer_UIInteractive(Object sender, EventArgs e)
		{
			if (Frame.IsInstanciated && Frame.Current.Data.IsAlive)
			{
				ResetKATimer();
				RequestSent += KATimer_RequestSent;
			}
		}

		private void KATimer_RequestSent(Object sender, EventArgs e)
		{
			// The handler detaches itself, so it runs once per arming. It then drops any
			// keep-alive request or timer, because a regular request is being sent.
			RequestSent -= KATimer_RequestSent;
			if (_KARequest != null)
				_KARequest.Abort();
			if (_KATimer != null)
				UnsetKATimer();
		}

		private void SetKATimer()
		{
			// The delay is in seconds and feeds a one-shot timer. For example, a UATimeout of 120
			// gives 105 s, 60 gives 45 s (not above 60, so 75%), and 40 gives 30 s.
			Int32 delay = Frame.Current.Data.UATimeout > 60 ? Frame.Current.Data.UATimeout - 15 : (Int32)(Frame.Current.Data.UATimeout * 0.75);
			_KATimer = new System.Threading.Timer(KATimerCallback, null, delay * 1000, System.Threading.Timeout.Infinite);
		}
		private void UnsetKATimer()
		{
			_KATimer.Dispose();
			_KATimer = null;
		}
		private void ResetKATimer()
		{
			SetKATimer();
		}

		/// <summary>
		/// This acts only when a timer is still set. Once FireKATimer has unset the timer, a call
		/// here changes nothing.
		/// </summary>
		private void ClearKATimer()
		{
			if (_KATimer != null)
			{
				UnsetKATimer();
				RequestSent -= KATimer_RequestSent;
			}
		}

		private void KATimerCallback(Object state)
		{
			// The timer callback runs off the UI thread, so the request is started on the
			// dispatcher.
			Dispatcher.BeginInvoke((Action)delegate { FireKATimer(); });
		}

		private void FireKATimer()
		{
			// The timer may be unset between the callback and the dispatch, for example by a send;
			// in that case no keep-alive goes out.
			if (_KATimer != null)
			{
				_KARequest = new HTTPRequest(AbsoluteURIToHost(Frame.Current.Data.KAURL));
				_KARequest.HTTPResponse += KATimer_HTTPResponse;
				_KARequest.Get();
				// The timer is one-shot and is re-armed only by a successful keep-alive response.
				UnsetKATimer();
			}
		}

		private void KATimer_HTTPResponse(Object sender, HTTPRequest.HTTPResponseArgs e)
		{
			e.HTTPRequest.HTTPResponse -= KATimer_HTTPResponse;
			_KARequest = null;
			switch (e.Status)
			{
				// Both codes count as success and re-arm the timer for another interval. Any other
				// status goes to ClearKATimer.
				case 204: // OK 204
				case 1223: // Internet Explorer 1223 Error Code (aka HTTP 204)
					ResetKATimer();
					break;
				default:
					ClearKATimer();
					break;
			}
		}

		public void RestartPage()
		{
			// Drops the keep-alive subscription and resets validated actions before sending a
			// fresh startup request to the saved host.
			ResetApplication();
			StartApplication(HostURI);
		}

		public void RefreshPage()
		{
			// Cuts the last path segment: "/app/main/h" becomes "/app/main".
			Int32 i = Frame.Current.Data.URL.LastIndexOf('/');
			String uri = Frame.Current.Data.URL.Substring(0, i); // remove handler + pseudo-env
			HTTPRequest r = new HTTPRequest(AbsoluteURIToHost(uri));
			r.Headers["Accept"] = "text/xml";
			r.HTTPResponse += RefreshPage_HTTPResponse;
			r.HTTPError += RefreshPage_HTTPError;
			r.Get();
			NotifyRequestSent();
		}

		private void RefreshPage_HTTPResponse(Object sender, HTTPRequest.HTTPResponseArgs e)
		{
			try
			{
				// Handlers are detached first so the request cannot raise again. The outer try
				// reports any later failure as a generic error with the frame marked dead.
				CleanRefreshPageRequest(e.HTTPRequest);
				if (!e.RequestCanceled)
					switch (e.Status)
					{
						case 200: // OK
							String contentType = ParseContentType(e.ContentType);
							// Other content types skip loading but still go through
							// FinishUIUpdating.
							if (contentType == "text/xml")
							{
								try
								{
									ResetValidatedServerActions();
									ServerContentLoader.Current.LoadDocument(e.Body);
								}
								catch (IncrementalMarkupParser.Exception ex)
								{
									Frame.Current.Data.IsAlive = false;
									IsUIInteractive = true;
									HandleXamlParseException(ex.InnerException as XamlParseException, ex.Content);
									// Returning here skips FinishUIUpdating, which leaves the
									// frame dead and the UI unlocked for the error view.
									return; // cancel UI updating
								}
							}
							FinishUIUpdating();
							break;
						default:
							Frame.Current.Data.IsAlive = false;
							IsUIInteractive = true;
							(Application.Current as ErrorHandler).ShowNetworkError(e.Status, e.StatusText);
							break;
					}
			}
			catch (Exception ex)
			{
				Frame.Current.Data.IsAlive = false;
				IsUIInteractive = true;
				(Application.Current as ErrorHandler).ShowGenericError(ex.GetType().FullName, null, BuildExceptionMessageList(ex), ex.StackTrace);
			}
		}

		private void RefreshPage_HTTPError(Object sender, HTTPRequest.HTTPErrorArgs e)
		{
			ResetValidatedServerActions();
			CleanRefreshPageRequest(e.HTTPRequest);

			Frame.Current.Data.IsAlive = false;
			IsUIInteractive = true;
			(Application.Current as ErrorHandler).ShowGenericError(e.Exception.GetType().FullName, null, BuildExceptionMessageList(e.Exception), e.Exception.StackTrace);
		}

		private void CleanRefreshPageRequest(HTTPRequest r)
		{
			r.HTTPResponse -= RefreshPage_HTTPResponse;
			r.HTTPError -= RefreshPage_HTTPError;
		}

		public void StartupApplication(Uri uri)
		{
			ServerContentLoader.StartupApplication(() => StartApplication(uri));
		}

		private void StartApplication(Uri uri)
		{
			HostURI = new Uri(uri.GetComponents(UriComponents.SchemeAndServer | UriComponents.PathAndQuery, UriFormat.Unescaped));

			String postData = String.Empty;
			if (!String.IsNullOrEmpty(uri.Fragment))
				uri = AbsoluteURIToHost(uri.GetComponents(UriComponents.Fragment, UriFormat.Unescaped));
			else
			{
				String s = StoreSettings.GetStreamSettings("Forms\\Table Columns");
				if (!String.IsNullOrEmpty(s))
					postData = String.Format("storedSettings={0}", HttpUtility.UrlEncode(s));
				uri = new Uri(String.Format("{0}{1}Bootstrap=done", uri.AbsoluteUri, !String.IsNullOrEmpty(uri.Query) ? '&' : '?'), UriKind.Absolute);
			}

			// Subscribed before the request, so the first interactive state after loading arms the
			// keep-alive.
			UIInteractive += KATimer_UIInteractive;

			HTTPRequest r = new HTTPRequest(uri);
			r.Headers["Accept"] = "text/xml";
			r.HTTPResponse += StartApplication_HTTPResponse;
			r.HTTPError += StartApplication_HTTPError;
			// The request is a GET unless there are stored settings to post as a form body.
			if (String.IsNullOrEmpty(postData))
				r.Get();
			else
			{
				r.Headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
				r.Method = "POST";
				r.Post(Encoding.UTF8.GetBytes(postData));
			}

			NotifyRequestSent();
		}

		private void ResetApplication()
		{
			UIInteractive -= KATimer_UIInteractive;
			ResetValidatedServerActions();
		}

		private void HandleXamlParseException(XamlParseException ex, String s)
		{
			String front = String.Empty;
			String error = String.Empty;
			String back = String.Empty;

			// Positions are 1-based. For a line such as <T Width="bad"/> with position 10, the tag
			// is 0..15 and errorPos is 9, which follows '='. The result is front "<T ", error
			// Width="bad" and back "/>". Without a position, all three parts stay empty.
			if (ex.LineNumber > 0 && ex.LinePosition > 0)
			{
				String[] lines = s.Split('\n');
				String xml = lines[ex.LineNumber - 1];
				Int32 tagStartPos = xml.LastIndexOf('<', ex.LinePosition - 1);
				tagStartPos = tagStartPos == -1 ? 0 : tagStartPos;
				Int32 tagEndPos = xml.IndexOf('>', ex.LinePosition - 1);
				tagEndPos = tagEndPos == -1 ? xml.Length - 1 : tagEndPos;
				error = xml.Substring(tagStartPos, tagEndPos - tagStartPos + 1);
				Int32 errorPos = ex.LinePosition - 1 - tagStartPos;
				if (errorPos > 2 && error[errorPos - 1] == '=')
				{
					Int32 attrStartPos = error.LastIndexOf(' ', errorPos - 1);
					attrStartPos = attrStartPos == -1 ? 0 : attrStartPos;
					Int32 valueStartPos = error.IndexOf('"', errorPos - 1);
					valueStartPos = valueStartPos == -1 ? 0 : valueStartPos;
					Int32 valueEndPos = error.IndexOf('"', valueStartPos + 1);
					valueEndPos = valueEndPos == -1 ? error.Length - 1 : valueEndPos;
					front = error.Substring(0, attrStartPos + 1);
					back = error.Substring(valueEndPos + 1);
					error = error.Substring(attrStartPos + 1, valueEndPos - attrStartPos);
				}
			}
			(Application.Current as ErrorHandler).ShowXamlError(BuildExceptionMessageList(ex), front, error, back, ex.InnerException != null ? ex.InnerException.StackTrace : String.Empty);
		}

		/// <summary>
		/// Walks the InnerException chain from outermost to innermost. Null input gives an empty
		/// list.
		/// </summary>
		public List<String> BuildExceptionMessageList(Exception ex)
		{
			List<String> messageList = new List<String>();
			while (ex != null)
			{
				messageList.Add(ex.Message);
				ex = ex.InnerException;
			}
			return messageList;
		}

		public String ServerVersion { get; private set; }

		private void StartApplication_HTTPResponse(Object sender, HTTPRequest.HTTPResponseArgs e)
		{
			CleanStartApplicationRequest(e.HTTPRequest);
			if (!e.RequestCanceled)
				switch (e.Status)
				{
					case 200: // OK
						try
						{
							// The server version is read from the response header before the body
							// is loaded.
							ServerVersion = e.Header("X-TorraLio-Server");
							ServerContentLoader.Current.LoadDocument(e.Body);
							FinishUIUpdating();
						}
						catch (IncrementalMarkupParser.Exception ex)
						{
							Frame.Current.Data.IsAlive = false;
							IsUIInteractive = true;
							HandleXamlParseException(ex.InnerException as XamlParseException, ex.Content);
						}
						catch (Exception ex)
						{
							// The frame may not exist yet if loading failed early, so it is
							// checked before use.
							if (Frame.IsInstanciated)
								Frame.Current.Data.IsAlive = false;
							IsUIInteractive = true;
							(Application.Current as ErrorHandler).ShowGenericError(ex.GetType().FullName, null, BuildExceptionMessageList(ex), ex.StackTrace);
						}
						break;
					default:
						(Application.Current as ErrorHandler).ShowNetworkError(e.Status, e.StatusText);
						break;
				}
		}

		private void StartApplication_HTTPError(Object sender, HTTPRequest.HTTPErrorArgs e)
		{
			CleanStartApplicationRequest(e.HTTPRequest);
			if (Frame.IsInstanciated)
				Frame.Current.Data.IsAlive = false;
			IsUIInteractive = true;
			(Application.Current as ErrorHandler).ShowGenericError(e.Exception.GetType().FullName, null, BuildExceptionMessageList(e.Exception), e.Exception.StackTrace);
		}

		private void CleanStartApplicationRequest(HTTPRequest r)
		{
			r.HTTPResponse -= StartApplication_HTTPResponse;
			r.HTTPError -= StartApplication_HTTPError;
		}

		private void SendProcessingSignal()
		{
			SendData(ProcessingPing);
		}

		private Boolean _hasStandByData;

		/// <summary>
		/// Marks data as waiting and collects it on a later dispatcher pass, so several calls in
		/// one pass produce one post. While a request is pending, FinishUIUpdating picks up the
		/// data instead.
		/// </summary>
		public void PostData()
		{
			_hasStandByData = true;
			Dispatcher.BeginInvoke((Action)delegate
				{
					if (_hasStandByData && !IsRequestPending)
						SendData(CollectPendingData());
				});
		}

		private String CollectPendingData()
		{
			// The flag is cleared before DataCollecting is raised, so a handler that calls
			// PostData schedules another pass.
			_hasStandByData = false;
			StringBuilder sb = new StringBuilder();
			if (DataCollecting != null)
			{
				DataCollectingArgs e = new DataCollectingArgs();
				DataCollecting(this, e);
				// Pairs are joined in the order they were added: ("a","1") and ("b",null) become
				// "a=1&b".
				foreach (KeyValuePair<String, String> d in e.Data)
				{
					if (sb.Length > 0)
						sb.Append('&');
					sb.Append(MakeURLEncodedKeyValuePair(d.Key, d.Value));
				}
			}
			return sb.ToString();
		}

		private HTTPRequest _pendingSUARequest;

		private String MakeURLEncodedKeyValuePair(String key, String value)
		{
			// A null or empty value sends only the encoded key, with no '='.
			if (!String.IsNullOrEmpty(value))
				return String.Format("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(value));
			return HttpUtility.UrlEncode(key);
		}

		private Boolean SendData(String events)
		{
			// Returns false when the frame is dead or there is nothing to post. FinishUIUpdating
			// uses false to unlock the UI.
			if (!Frame.Current.Data.IsAlive)
				return false;
			if (events.Length == 0)
				return false;

			_pendingSUARequest = new HTTPRequest(AbsoluteURIToHost(Frame.Current.Data.URL));
			_pendingSUARequest.Headers["Content-Type"] = "application/x-www-form-urlencoded; charset=UTF-8";
			_pendingSUARequest.Headers["Accept"] = "application/javascript,text/xml";
			_sentData = events;
			_pendingSUARequest.Method = "POST";
			_pendingSUARequest.HTTPResponse += SUA_HTTPResponse;
			_pendingSUARequest.HTTPError += SUA_HTTPError;
			_pendingSUARequest.Post(Encoding.UTF8.GetBytes(_sentData));

			NotifyRequestSent();
			if (DataSent != null)
				DataSent(this, new DataSentArgs { SentData = _sentData });
			// Cleared only in FinishUIUpdating, after the response document has been handled.
			_isRequestPending = true;

			return true;
		}

		private void SendData(String key, String value)
		{
			SendData(MakeURLEncodedKeyValuePair(key, value));
		}

		private void SendData(String key, Double value)
		{
			SendData(key, Convert.ToString(value));
		}

		public event EventHandler<DataSentArgs> DataSent;

		/// <summary>
		/// Group 1 captures the media type ahead of any parameters, so "text/xml; charset=utf-8"
		/// yields "text/xml". Group 2 is not read.
		/// </summary>
		private static Regex ContentTypePattern = new Regex(@"(?:\s*([^/]+/[^;\s]+))(?:;\s*charset\s*=\s*([^\s]*))?");

		private static String ParseContentType(String contentType)
		{
			Match m = ContentTypePattern.Match(contentType);
			if (m.Success)
				return m.Groups[1].Value;
			return String.Empty;
		}

		private void SUA_HTTPError(Object sender, HTTPRequest.HTTPErrorArgs e)
		{
			ResetValidatedServerActions();
			CleanSUARequest(e.HTTPRequest);
			Frame.Current.Data.IsAlive = false;
			IsUIInteractive = true;
			(Application.Current as ErrorHandler).ShowGenericError(e.Exception.GetType().FullName, null, BuildExceptionMessageList(e.Exception), e.Exception.StackTrace);
		}

		private void CleanSUARequest(HTTPRequest r)
		{
			r.HTTPResponse -= SUA_HTTPResponse;
			r.HTTPError -= SUA_HTTPError;
			_pendingSUARequest = null;
		}

		private void FinishUIUpdating()
		{
			if (UIUpdated != null)
				UIUpdated(this, EventArgs.Empty);
			UIUpdated = null; // explicitly clear subscribers to limit the number of handlers requests to just the current instruction queue, this don't change the multicast invocation of the current 'UIUpdated' event
			// Cleared before the next step is chosen, so the SendData calls below can start a new
			// request.
			_isRequestPending = false;
			if (Frame.Current.Data.IsAlive)
				if (Frame.Current.Data.IsProcessing)
				{
					FrontCall fc = Frame.Current.Data.FrontCall;
					if (fc != null)
						try
						{
							// The value "-2" remains if the application has no FrontCallHandler.
							// On success it becomes "0" followed by each value after ';', with ';'
							// inside values escaped, so "a;b" and 5 give "0;a\;b;5". Any other
							// outcome sends the numeric FrontCallResult.
							String results = "-2";
							FrontCallHandler fch = Application.Current as FrontCallHandler;
							if (fch != null)
							{
								Object[] returnValues;
								FrontCallResult fcr = fch.Execute(fc, out returnValues);
								if (fcr == FrontCallResult.Success && returnValues != null)
								{
									StringBuilder sb = new StringBuilder();
									sb.Append('0');
									for (Int32 i = 0; i < returnValues.Length; i++)
									{
										sb.Append(';');
										sb.Append(returnValues[i].ToString().Replace(";", "\\;"));
									}
									results = sb.ToString();
								}
								else
									results = Convert.ToString(Convert.ToInt32(fcr));
							}
							SendData(fc.XDID, results);
						}
						catch (Exception)
						{
							// Any exception while executing or formatting is reported to the
							// server as FunctionCallFailed, sent through the numeric overload.
							SendData(fc.XDID, (Int32)FrontCallResult.FunctionCallFailed); // Frontcall failed
						}
					else
					{
						// With no front call, an optional launch URL opens in a new window as the
						// host plus '#' plus the URL. A processing ping then asks the server to
						// continue.
						if (!String.IsNullOrEmpty(Frame.Current.Data.LaunchURL))
							Navigate(new Uri(String.Concat(HostURI.AbsoluteUri, '#', Frame.Current.Data.LaunchURL)), "_blank");
						SendProcessingSignal();
					}
				}
				else if (!_hasStandByData)
					IsUIInteractive = true;
				else
					Dispatcher.BeginInvoke((Action)delegate
						{
							// Rechecked because another request may have started first. False from
							// SendData means nothing went out, so the UI is unlocked.
							if (!_isRequestPending)
								if (!SendData(CollectPendingData()))
									IsUIInteractive = true;
						});
			else
			{
				// A frame that is no longer alive ends the session through the application's
				// Closed hook, if it implements ApplicationHandler.
				ApplicationHandler ah = Application.Current as ApplicationHandler;
				if (ah != null)
					ah.Closed();
			}
		}

		public event EventHandler UIInteractive;
		private Boolean _isUIInteractive;
		public Boolean IsUIInteractive
		{
			get
			{ return _isUIInteractive; }
			private set
			{
				// Only real changes are stored, and only a change to true raises UIInteractive,
				// which is what arms the keep-alive.
				if (_isUIInteractive != value)
				{
					_isUIInteractive = value;
					if (_isUIInteractive && UIInteractive != null)
						UIInteractive(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler<ValidatedServerActionsArgs> ValidatedServerActions;
		private void ResetValidatedServerActions()
		{
			if (ValidatedServerActions != null)
				ValidatedServerActions(this, new ValidatedServerActionsArgs(0));
		}

		public void ShowAUITree()
		{
			Navigate(AbsoluteURIToHost(Frame.Current.Data.AUIURL), "_blank");
		}

		public void ShowLogFile()
		{
			Navigate(AbsoluteURIToHost(Frame.Current.Data.LogFileURL), "_blank");
		}

		public void ShowGWCXAMLTree()
		{
			// Uses the same trimming as RefreshPage: the last path segment is removed.
			Int32 i = Frame.Current.Data.URL.LastIndexOf('/');
			String url = Frame.Current.Data.URL.Substring(0, i); // remove handler + pseudo-env
			Navigate(AbsoluteURIToHost(url), "_blank");
		}

		public void DeferAction(Action action, Int32 times = 1)
		{
			Action<Int32> begin = null;
			// Each step re-queues itself on the dispatcher until the count runs out. Example:
			// times 3 runs the action on the third dispatcher pass; 0 or less runs it at once.
			begin = (c) =>
			{
				if (c-- > 0)
					Dispatcher.BeginInvoke((Action)(() => begin(c)));
				else
					action();
			};
			begin(times);
		}

		public class DataSentArgs : EventArgs
		{
			public String SentData { get; internal set; }
		}

		public class DataCollectingArgs : EventArgs
		{
			private List<KeyValuePair<String, String>> _data = new List<KeyValuePair<String, String>>();

			/// <summary>
			/// The constructor is internal, so only Server creates these, when it raises
			/// DataCollecting.
			/// </summary>
			internal DataCollectingArgs()
			{
			}

			public void AddData(String d)
			{
				AddData(d, null);
			}

			public void AddData(String d, String v)
			{
				_data.Add(new KeyValuePair<String, String>(d, v));
			}

			public void AddData(String d, Double v)
			{
				// The value is floored before formatting, so 3.7 gives "3" and -1.2 gives "-2".
				AddData(d, Convert.ToString(Math.Floor(v)));
			}

			internal List<KeyValuePair<String, String>> Data { get { return _data; } }
		}

		public class ValidatedServerActionsArgs : EventArgs
		{
			Int32 _count;

			public ValidatedServerActionsArgs(Int32 count)
			{
				_count = count;
			}

			public Int32 Count { get { return _count; } }
		}
	}
}
