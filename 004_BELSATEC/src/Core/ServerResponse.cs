using System;
using System.Json;
using System.Windows;
using System.Windows.Markup;

namespace BELSATEC.Core
{
	/// <summary>
	/// The handling of the server's reply to posted data. A text/xml reply is a whole document; an
	/// application/javascript reply is a JSON object whose "updates" are applied in order (op
	/// "append", "insert", "remove" or "attribute", with the element's "id" and its "markup", or
	/// the attribute's "name" and "value") and whose "validated" is the number of posted server
	/// actions the server took.
	/// </summary>
	public partial class Server
	{
		private void SUA_HTTPResponse(Object sender, HTTPRequest.HTTPResponseArgs e)
		{
			try
			{
				CleanSUARequest(e.HTTPRequest);
				// A canceled request leaves the UI untouched and the session state unchanged.
				if (!e.RequestCanceled)
					switch (e.Status)
					{
						case 200: // OK
							String contentType = ParseContentType(e.ContentType);
							try
							{
								if (contentType == "text/xml")
								{
									ResetValidatedServerActions();
									ServerContentLoader.Current.LoadDocument(e.Body);
								}
								else if (contentType == "application/javascript")
									ApplyIncrementalUpdates(JsonValue.Parse(e.Body));
							}
							catch (IncrementalMarkupParser.Exception ex)
							{
								Frame.Current.Data.IsAlive = false;
								IsUIInteractive = true;
								HandleXamlParseException(ex.InnerException as XamlParseException, ex.Content);
								return; // cancel UI updating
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

		private void ApplyIncrementalUpdates(JsonValue reply)
		{
			if (reply.ContainsKey("updates"))
				foreach (JsonValue update in (JsonArray)reply["updates"])
				{
					String id = (String)update["id"];
					switch ((String)update["op"])
					{
						case "append":
							ServerContentLoader.Current.AppendContent(id, (String)update["markup"]);
							break;
						case "insert":
							ServerContentLoader.Current.InsertContent(id, (String)update["markup"]);
							break;
						case "remove":
							ServerContentLoader.Current.RemoveElement(id);
							break;
						case "attribute":
							ServerContentLoader.Current.UpdateAttribute(id, (String)update["name"], update.ContainsKey("value") ? (String)update["value"] : null);
							break;
					}
				}
			// Every post gets one report, which the server action queue waits for.
			if (ValidatedServerActions != null)
				ValidatedServerActions(this, new ValidatedServerActionsArgs(reply.ContainsKey("validated") ? (Int32)reply["validated"] : 0));
		}
	}
}
