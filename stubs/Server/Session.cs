// Stand-in of the application server: one session's live document and the replies to its posts.
//
// A post is form data: "t" (the processing ping), "<XDID>=<result>" (a front call's result) and
// "l=<orders>" (orders joined with '|', "ID/value" or "ID"; '/', '\' and '|' escaped by '\').
// The reply is computed from them, in order:
//   - each order of "l" is looked up by its ID: the actions are Documents/<name>.json
//     "actions"[ID] (one or a list, run in order), else the Tag attribute of the element whose
//     core:Frame.Id is ID. A value order stores the value (AppServer.Values; a TextBox's Text and
//     the ServerValue of the sa:Value elements with that ServerID in the live document too) and
//     runs the actions if there are any. An action order runs its actions; one with none is
//     refused, except on a TextBox (an emptied value) or when an element has that ServerID (a
//     view model's order). Orders stop at the first refused one: "validated" is the number
//     accepted before it.
//   - a front-call result is kept (AppServer.FrontCallResults), the core:FrontCall with that XDID
//     is removed by its Frame.Id and IsProcessing set False on "data".
//   - a ping clears a LaunchURL set on "data"; with no script entry left it sets IsProcessing False.
//   - then the next script entry, if any, is taken (one per post, whatever the post held).
// Actions ("verb:arg:rest"; {value} is the order's value, {n} the lowest number from the parent's
// count of identified children up that gives ids not yet in the document):
//   append:<parent id>:<markup>    remove:<id>    removelast:<parent id>
//   attribute:<id>:<name>=<text>   echo:<id> (Text = value)
//   frontcall:<module>.<function>:<p1>;<p2>   (appends a core:FrontCall with XDID fcN to the
//                                  element "frontcall", the AppData.FrontCall property element,
//                                  and sets IsProcessing True)
//   end  (IsAlive False)
//   badmarkup[:<parent id>]  (appends an unknown element; not applied to the live document)
//   status:<code>  (a plain status reply)    reject  (the order is refused)
//   delay:<ms>  (the reply waits that long)
// Script: Documents/<name>.json is either a list of entries or {"actions": {ID: action(s)},
// "script": [entries]} (comments allowed). An entry is {"status": 500}, {"document": "<name>"}, or
// {"updates": [update...], "actions": [action...], "validated": N} (all optional; updates come
// first, then actions; validated overrides the count). An update is {"op": "append"|"insert",
// "id", "markup"}, {"op": "remove", "id"} or {"op": "attribute", "id", "name", "value"} (null
// value: reset). A status reply (from an order or an entry) or a document reply replaces the updates
// (a status reply leaves the live document as it was before the post).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace ServerStandIn
{
    internal sealed class Session
    {
        private const string CoreNamespace = "clr-namespace:BELSATEC.Core;assembly=BELSATEC.Core";
        private static readonly XName IdName = XName.Get("Frame.Id", CoreNamespace);
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly JsonDocumentOptions ScriptOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        private readonly AppServer _server;
        private readonly Dictionary<string, List<string>> _actions = new Dictionary<string, List<string>>();
        private readonly List<JsonNode> _script = new List<JsonNode>();
        private int _scriptIndex;
        private int _frontCalls;

        // Per reply.
        private int _status;
        private string _document;
        private JsonArray _updates;

        public Session(AppServer server, string id)
        {
            _server = server;
            Id = id;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        /// <summary>The document's text as its file holds it.</summary>
        public string Text { get; private set; }
        public XDocument Live { get; private set; }

        public string Serialize()
        {
            return Live.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Makes Documents/name.xaml (and its .json) the session's; false if there is none.</summary>
        public bool Load(string name)
        {
            string file = Path.Combine(_server.DocumentsDir, name + ".xaml");
            if (!File.Exists(file))
            {
                return false;
            }
            Text = File.ReadAllText(file);
            Live = XDocument.Parse(Text, LoadOptions.PreserveWhitespace);
            Name = name;
            _actions.Clear();
            _script.Clear();
            _scriptIndex = 0;
            string json = Path.ChangeExtension(file, ".json");
            if (File.Exists(json))
            {
                JsonNode root = JsonNode.Parse(File.ReadAllText(json), null, ScriptOptions);
                JsonArray script = root as JsonArray ?? root["script"] as JsonArray;
                if (root is JsonObject && root["actions"] is JsonObject)
                {
                    foreach (KeyValuePair<string, JsonNode> action in root["actions"].AsObject())
                    {
                        _actions[action.Key] = action.Value is JsonArray ? action.Value.AsArray().Select(Str).ToList() : new List<string> { Str(action.Value) };
                    }
                }
                _script.AddRange(script ?? new JsonArray());
            }
            return true;
        }

        public AppServer.Response Post(List<KeyValuePair<string, string>> form)
        {
            _status = 200;
            _document = null;
            _updates = new JsonArray();
            XDocument before = new XDocument(Live);
            int validated = 0;
            bool ping = false;
            foreach (KeyValuePair<string, string> kv in form)
            {
                if (kv.Key == "t")
                {
                    ping = true;
                }
                else if (kv.Key == "l")
                {
                    validated = Orders(kv.Value ?? "");
                }
                else
                {
                    FrontCallResult(kv.Key, kv.Value ?? "");
                }
            }
            if (_status == 200 && _document == null)
            {
                XElement data = Find("data");
                if (ping && data != null && !string.IsNullOrEmpty((string)data.Attribute("LaunchURL")))
                {
                    Attribute("data", "LaunchURL", null);
                }
                if (_scriptIndex < _script.Count)
                {
                    validated = Entry(_script[_scriptIndex++].AsObject(), validated);
                }
                else if (ping)
                {
                    Attribute("data", "IsProcessing", "False");
                }
            }
            if (_status != 200)
            {
                Live = before; // the client gets none of the updates
                return AppServer.Response.Text(_status, _status == 500 ? "Internal Server Error" : "Error " + _status);
            }
            if (_document != null)
            {
                return AppServer.Response.Text(200, _document, "text/xml");
            }
            JsonObject reply = new JsonObject { ["validated"] = validated, ["updates"] = _updates };
            return AppServer.Response.Text(200, reply.ToJsonString(JsonOptions), "application/javascript");
        }

        private int Orders(string orders)
        {
            int accepted = 0;
            foreach (string order in SplitEscaped(orders, '|', int.MaxValue))
            {
                List<string> parts = SplitEscaped(order, '/', 2);
                string id = Unescape(parts[0]);
                string value = parts.Count > 1 ? Unescape(parts[1]) : null;
                XElement element = Find(id);
                XElement named = Live.Root.Descendants().FirstOrDefault(e => (string)e.Attribute("ServerID") == id);
                List<string> actions;
                if (!_actions.TryGetValue(id, out actions) && element != null && element.Attribute("Tag") != null)
                {
                    actions = new List<string> { (string)element.Attribute("Tag") };
                }
                if (value == null && actions == null && element != null && element.Name.LocalName == "TextBox")
                {
                    value = "";
                }
                if (value != null)
                {
                    _server.RecordValue(id, value);
                    if (element != null && element.Name.LocalName == "TextBox")
                    {
                        element.SetAttributeValue("Text", value);
                    }
                    foreach (XElement held in Live.Root.Descendants().Where(e => e.Name.LocalName == "Value" && (string)e.Attribute("ServerID") == id))
                    {
                        held.SetAttributeValue("ServerValue", value);
                    }
                }
                if (actions != null ? !actions.All(a => Act(a, value)) : value == null && named == null)
                {
                    break;
                }
                accepted++;
                if (_status != 200 || _document != null)
                {
                    break;
                }
            }
            return accepted;
        }

        private void FrontCallResult(string xdid, string result)
        {
            XElement call = Live.Descendants(XName.Get("FrontCall", CoreNamespace)).FirstOrDefault(e => (string)e.Attribute("XDID") == xdid);
            if (call == null)
            {
                return;
            }
            _server.RecordFrontCall((string)call.Attribute("Module") + "." + (string)call.Attribute("Function"), result);
            if (call.Attribute(IdName) != null)
            {
                Update(Op("remove", (string)call.Attribute(IdName)));
            }
            Attribute("data", "IsProcessing", "False");
        }

        private int Entry(JsonObject entry, int validated)
        {
            if (entry["status"] != null)
            {
                _status = (int)entry["status"];
                return validated;
            }
            if (entry["document"] != null)
            {
                if (Load(Str(entry["document"])))
                {
                    _document = Text;
                }
                else
                {
                    _status = 404;
                }
                return validated;
            }
            foreach (JsonNode u in entry["updates"] as JsonArray ?? new JsonArray())
            {
                Update(Op(Str(u["op"]), Str(u["id"]), Str(u["markup"]), Str(u["name"]), Str(u["value"])));
            }
            foreach (JsonNode action in entry["actions"] as JsonArray ?? new JsonArray())
            {
                Act(Str(action), null);
            }
            return entry["validated"] != null ? (int)entry["validated"] : validated;
        }

        /// <summary>Runs one action; false when it cannot be done (the order is refused).</summary>
        private bool Act(string action, string value)
        {
            string[] p = action.Split(':', 3);
            string verb = p[0];
            string arg = p.Length > 1 ? p[1] : null;
            string rest = p.Length > 2 ? p[2] : "";
            XElement target = arg != null ? Find(arg) : null;
            switch (verb)
            {
                case "append":
                    return target != null && Update(Op("append", arg, Fill(rest, value, target)));
                case "remove":
                    return target != null && Update(Op("remove", arg));
                case "removelast":
                    XElement last = target == null ? null : target.Elements().LastOrDefault(e => e.Attribute(IdName) != null);
                    return last != null && Update(Op("remove", (string)last.Attribute(IdName)));
                case "attribute":
                    int eq = rest.IndexOf('=');
                    return target != null && eq > 0 && Attribute(arg, rest.Substring(0, eq), rest.Substring(eq + 1).Replace("{value}", value ?? ""));
                case "echo":
                    return target != null && Attribute(arg, "Text", value ?? "");
                case "end":
                    return Attribute("data", "IsAlive", "False");
                case "frontcall":
                    return arg != null && FrontCall(arg, rest);
                case "badmarkup":
                    _updates.Add(Op("append", arg ?? "form", "<UnknownElement core:Frame.Id=\"bad" + _updates.Count + "\" Text=\"bad\"/>"));
                    return true;
                case "delay":
                    System.Threading.Thread.Sleep(int.Parse(arg));
                    return true;
                case "status":
                    int status;
                    if (!int.TryParse(arg, out status))
                    {
                        return false;
                    }
                    _status = status;
                    return true;
                default: // "reject" and anything unknown
                    return false;
            }
        }

        private bool FrontCall(string call, string parameters)
        {
            if (Find("frontcall") == null || Find("data") == null)
            {
                return false;
            }
            string core = Live.Root.GetPrefixOfNamespace(CoreNamespace) ?? "core";
            int dot = call.IndexOf('.');
            string xdid = "fc" + (++_frontCalls);
            while (Find(xdid) != null)
            {
                xdid = "fc" + (++_frontCalls);
            }
            StringBuilder markup = new StringBuilder();
            markup.AppendFormat("<{0}:FrontCall {0}:Frame.Id=\"{1}\" XDID=\"{1}\" Module=\"{2}\" Function=\"{3}\">", core, xdid,
                Esc(dot < 0 ? call : call.Substring(0, dot)), Esc(dot < 0 ? "" : call.Substring(dot + 1)));
            foreach (string parameter in parameters.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                markup.AppendFormat("<{0}:FrontCallParameter Value=\"{1}\"/>", core, Esc(parameter));
            }
            markup.AppendFormat("</{0}:FrontCall>", core);
            return Update(Op("append", "frontcall", markup.ToString())) && Attribute("data", "IsProcessing", "True");
        }

        private string Fill(string template, string value, XElement parent)
        {
            string markup = template.Replace("{value}", Esc(value ?? ""));
            if (!markup.Contains("{n}"))
            {
                return markup;
            }
            int n = parent.Elements().Count(e => e.Attribute(IdName) != null) + 1;
            while (Fragment(markup.Replace("{n}", n.ToString())).SelectMany(e => e.DescendantsAndSelf()).Any(e => e.Attribute(IdName) != null && Find((string)e.Attribute(IdName)) != null))
            {
                n++;
            }
            return markup.Replace("{n}", n.ToString());
        }

        private bool Attribute(string id, string name, string value)
        {
            return Find(id) != null && Update(Op("attribute", id, null, name, value));
        }

        private static JsonObject Op(string op, string id, string markup = null, string name = null, string value = null)
        {
            JsonObject update = new JsonObject { ["op"] = op, ["id"] = id };
            if (op == "append" || op == "insert")
            {
                update["markup"] = markup;
            }
            else if (op == "attribute")
            {
                update["name"] = name;
                update["value"] = value;
            }
            return update;
        }

        /// <summary>Applies an update to the live document and adds it to the reply.</summary>
        private bool Update(JsonObject update)
        {
            XElement element = Find(Str(update["id"]));
            if (element != null)
            {
                switch (Str(update["op"]))
                {
                    case "append":
                        element.Add(Fragment(Str(update["markup"])));
                        break;
                    case "insert":
                        element.AddBeforeSelf(Fragment(Str(update["markup"])));
                        break;
                    case "remove":
                        element.Remove();
                        break;
                    case "attribute":
                        element.SetAttributeValue(XmlName(Str(update["name"])), Str(update["value"]));
                        break;
                }
            }
            _updates.Add(update);
            return true;
        }

        private XElement Find(string id)
        {
            return id == null ? null : Live.Root.DescendantsAndSelf().FirstOrDefault(e => (string)e.Attribute(IdName) == id);
        }

        /// <summary>"Text" or a prefixed "core:Frame.Foo", with the document's prefixes.</summary>
        private XName XmlName(string name)
        {
            int colon = name.IndexOf(':');
            return colon < 0 ? XName.Get(name) : (Live.Root.GetNamespaceOfPrefix(name.Substring(0, colon)) ?? XNamespace.None) + name.Substring(colon + 1);
        }

        /// <summary>Parses markup written with the document's prefixes.</summary>
        private List<XElement> Fragment(string markup)
        {
            StringBuilder wrapper = new StringBuilder("<fragment");
            foreach (XAttribute declaration in Live.Root.Attributes().Where(a => a.IsNamespaceDeclaration))
            {
                wrapper.Append(' ').Append(declaration);
            }
            wrapper.Append('>').Append(markup).Append("</fragment>");
            return XElement.Parse(wrapper.ToString()).Elements().ToList();
        }

        private static string Str(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        private static string Esc(string text)
        {
            return SecurityElement.Escape(text);
        }

        /// <summary>Splits at unescaped separators, at most max parts; escapes are kept.</summary>
        private static List<string> SplitEscaped(string text, char separator, int max)
        {
            List<string> parts = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length && parts.Count < max - 1; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                }
                else if (text[i] == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    i++;
                }
                result.Append(text[i]);
            }
            return result.ToString();
        }
    }
}
