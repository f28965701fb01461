// Stand-in of the application server: HTTP routing, sessions, cookies and what tests read back.
//
// Routes (<name> is a document, Documents/<name>.xaml):
//   GET|POST /<name>[?...]      start: a new session on a fresh copy of the document (text/xml);
//                               a POST body "storedSettings=..." is kept (StoredSettings).
//                               "/flaky" answers 503 to every odd start, else the "app" document.
//   POST /<name>/ua/<any>       a post of the client (see Session.cs for what it computes).
//   GET  /<name>/ua             refresh: the session's live document.
//   GET  /<name>/ka             keep-alive, 204 (KeepAliveCount).
//   GET  /<name>/interrupt      interrupt, 204 (InterruptCount).
//   POST /<name>/upload         multipart/form-data; files' names and sizes kept (Uploads); a
//                               file named "flaky..." is answered 503 every odd time it is sent.
//   GET  /<name>/aui, /log      the live document, the request log.
//   GET  /files/<file>          Documents/files/<file> as an attachment, else 404; "<n>MiB.bin"
//                               is n MiB of zeros sent one MiB every 400 ms (a slow download).
// The session is the one named by the "session" cookie, else the latest one started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace ServerStandIn
{
    public sealed class AppServer : IDisposable
    {
        public const string Version = "stand-in 1.0";

        private readonly object _lock = new object();
        private readonly List<string> _log = new List<string>();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, string>> _frontCallResults = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, long>> _uploads = new List<KeyValuePair<string, long>>();
        private HttpListener _listener;
        private Thread _thread;
        private int _flakyStarts;
        private int _flakyUploads;
        private int _keepAlives;
        private int _interrupts;
        private string _storedSettings;
        private string _lastCookie;

        public AppServer(int port = 0, string documentsDir = null)
        {
            Port = port;
            DocumentsDir = documentsDir ?? Path.Combine(Path.GetDirectoryName(typeof(AppServer).Assembly.Location), "Documents");
        }

        /// <summary>Raised (on the server thread) with each log line.</summary>
        public event Action<string> Logged;

        public int Port { get; private set; }
        public string DocumentsDir { get; private set; }
        public Uri BaseUri { get { return new Uri("http://127.0.0.1:" + Port + "/"); } }
        /// <summary>The start address of a document, e.g. http://127.0.0.1:N/app.</summary>
        public Uri StartUri(string document) { return new Uri(BaseUri, document); }

        // What tests read back; each is a copy taken under the lock.
        /// <summary>One line per request: "POST /app/ua/r l=name/abc -> 200 application/javascript [Cookie: ...]".</summary>
        public List<string> Log { get { lock (_lock) return new List<string>(_log); } }
        public int KeepAliveCount { get { lock (_lock) return _keepAlives; } }
        public int InterruptCount { get { lock (_lock) return _interrupts; } }
        public int SessionCount { get { lock (_lock) return _sessions.Count; } }
        /// <summary>The last storedSettings posted with a start request (decoded), or null.</summary>
        public string StoredSettings { get { lock (_lock) return _storedSettings; } }
        /// <summary>The Cookie header of the last request, or null when it had none.</summary>
        public string LastCookieHeader { get { lock (_lock) return _lastCookie; } }
        /// <summary>The last value posted for each order ID ("ID/value").</summary>
        public Dictionary<string, string> Values { get { lock (_lock) return new Dictionary<string, string>(_values); } }
        /// <summary>Front-call results in arrival order: "module.function" and the raw result, e.g. "0;1".</summary>
        public List<KeyValuePair<string, string>> FrontCallResults { get { lock (_lock) return new List<KeyValuePair<string, string>>(_frontCallResults); } }
        /// <summary>Uploaded files: name and size in bytes.</summary>
        public List<KeyValuePair<string, long>> Uploads { get { lock (_lock) return new List<KeyValuePair<string, long>>(_uploads); } }
        /// <summary>The live document of the latest session, as a refresh would serve it.</summary>
        public string LiveDocument { get { lock (_lock) return _sessions.Count > 0 ? _sessions[_sessions.Count - 1].Serialize() : null; } }

        internal void RecordValue(string id, string value) { _values[id] = value; }
        internal void RecordFrontCall(string call, string result) { _frontCallResults.Add(new KeyValuePair<string, string>(call, result)); }

        public void Start()
        {
            for (int attempt = 0; _listener == null; attempt++)
            {
                int port = Port != 0 ? Port : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                    _listener = listener;
                    Port = port;
                }
                catch (HttpListenerException)
                {
                    listener.Close();
                    if (Port != 0 || attempt >= 5)
                    {
                        throw;
                    }
                }
            }
            _thread = new Thread(Loop) { IsBackground = true, Name = "AppServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                _thread.Join(2000);
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("stand-in server: " + e);
                    try
                    {
                        context.Response.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>One reply: status, content type, body, extra headers.</summary>
        internal sealed class Response
        {
            public int Status = 200;
            public string ContentType;
            public byte[] Body;
            public int Pause; // ms between the body's MiB, sent apart from the loop
            public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

            public static Response Text(int status, string text, string type = "text/plain")
            {
                return new Response { Status = status, ContentType = type + "; charset=utf-8", Body = Encoding.UTF8.GetBytes(text) };
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            string cookie = request.Headers["Cookie"];
            bool multipart = (request.ContentType ?? "").StartsWith("multipart/");
            List<KeyValuePair<string, string>> form = multipart ? new List<KeyValuePair<string, string>>() : ParseForm(Encoding.UTF8.GetString(body));
            string[] segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            Response response;
            string line;
            lock (_lock)
            {
                _lastCookie = cookie;
                response = Route(request.HttpMethod, segments, form, body, request.ContentType, cookie);
                string shown = multipart ? "(multipart)" : string.Join("&", form.Select(kv => kv.Value == null ? kv.Key : kv.Key + "=" + kv.Value));
                line = string.Format("{0} {1}{2} -> {3}{4}{5}", request.HttpMethod, request.RawUrl, shown.Length > 0 ? " " + shown : "", response.Status,
                    response.ContentType != null ? " " + response.ContentType.Split(';')[0] : "", cookie != null ? " [Cookie: " + cookie + "]" : "");
                _log.Add(line);
            }
            Action<string> logged = Logged; // before the reply, so the line is out when the client has it
            if (logged != null)
            {
                logged(line);
            }
            HttpListenerResponse output = context.Response;
            output.StatusCode = response.Status;
            output.Headers["X-TorraLio-Server"] = Version;
            foreach (KeyValuePair<string, string> header in response.Headers)
            {
                output.Headers.Add(header.Key, header.Value);
            }
            if (response.ContentType != null)
            {
                output.ContentType = response.ContentType;
            }
            if (response.Body != null && response.Status != 204)
            {
                output.ContentLength64 = response.Body.Length;
                if (response.Pause > 0)
                {
                    new Thread(() => Trickle(output, response)) { IsBackground = true }.Start();
                    return;
                }
                output.OutputStream.Write(response.Body, 0, response.Body.Length);
            }
            output.Close();
        }

        private static void Trickle(HttpListenerResponse output, Response response)
        {
            try
            {
                for (int sent = 0; sent < response.Body.Length; sent += 1 << 20)
                {
                    Thread.Sleep(response.Pause);
                    output.OutputStream.Write(response.Body, sent, Math.Min(1 << 20, response.Body.Length - sent));
                    output.OutputStream.Flush();
                }
                output.Close();
            }
            catch (Exception)
            {
                output.Abort(); // the client went away
            }
        }

        private Response Route(string method, string[] segments, List<KeyValuePair<string, string>> form, byte[] body, string contentType, string cookie)
        {
            if (segments.Length == 1 && (method == "GET" || method == "POST"))
            {
                return StartSession(segments[0], form, cookie);
            }
            if (segments.Length == 2 && segments[0] == "files" && method == "GET")
            {
                return Download(segments[1]);
            }
            Session session = FindSession(segments.Length > 0 ? segments[0] : "", cookie);
            if (segments.Length == 3 && segments[1] == "ua" && method == "POST")
            {
                return session == null ? Response.Text(404, "No session") : session.Post(form);
            }
            if (segments.Length != 2 || method != (segments[1] == "upload" ? "POST" : "GET"))
            {
                return Response.Text(404, "Not Found");
            }
            switch (segments[1])
            {
                case "ua":
                case "aui":
                    return session == null ? Response.Text(404, "No session") : Response.Text(200, session.Serialize(), "text/xml");
                case "ka":
                    _keepAlives++;
                    return new Response { Status = 204 };
                case "interrupt":
                    _interrupts++;
                    return new Response { Status = 204 };
                case "log":
                    return Response.Text(200, string.Join("\n", _log));
                case "upload":
                    return Upload(body, contentType);
                default:
                    return Response.Text(404, "Not Found");
            }
        }

        private static bool IsPlainName(string name)
        {
            return Regex.IsMatch(name, @"^[A-Za-z0-9_\-][A-Za-z0-9_.\-]*$") && !name.Contains("..");
        }

        private Response StartSession(string name, List<KeyValuePair<string, string>> form, string cookie)
        {
            string document = name;
            if (name == "flaky")
            {
                if (++_flakyStarts % 2 == 1)
                {
                    return Response.Text(503, "Service Unavailable");
                }
                document = "app";
            }
            Session session = new Session(this, "s" + (_sessions.Count + 1));
            if (!IsPlainName(document) || !session.Load(document))
            {
                return Response.Text(404, "Not Found");
            }
            _sessions.Add(session);
            foreach (KeyValuePair<string, string> kv in form.Where(kv => kv.Key == "storedSettings"))
            {
                _storedSettings = kv.Value;
            }
            string remember = CookieValue(cookie, "remember") ?? Guid.NewGuid().ToString("N");
            Response response = Response.Text(200, session.Text, "text/xml");
            response.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "session=" + session.Id + "; Path=/"));
            response.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "remember=" + remember + "; Path=/; Expires=" + DateTime.UtcNow.AddDays(30).ToString("R")));
            return response;
        }

        private Session FindSession(string name, string cookie)
        {
            string id = CookieValue(cookie, "session");
            return _sessions.LastOrDefault(s => s.Id == id) ?? _sessions.LastOrDefault(s => s.Name == name) ?? _sessions.LastOrDefault();
        }

        private static string CookieValue(string header, string name)
        {
            foreach (string part in (header ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim() == name)
                {
                    return part.Substring(eq + 1).Trim();
                }
            }
            return null;
        }

        private Response Download(string name)
        {
            string file = Path.Combine(DocumentsDir, "files", name);
            Match slow = Regex.Match(name, @"^(\d{1,3})MiB\.bin$");
            if (!IsPlainName(name) || !File.Exists(file) && !slow.Success)
            {
                return Response.Text(404, "Not Found");
            }
            Response response = slow.Success && !File.Exists(file)
                ? new Response { ContentType = "application/octet-stream", Body = new byte[int.Parse(slow.Groups[1].Value) << 20], Pause = 400 }
                : new Response { ContentType = "application/octet-stream", Body = File.ReadAllBytes(file) };
            response.Headers.Add(new KeyValuePair<string, string>("Content-Disposition", "attachment; filename=\"" + name + "\""));
            return response;
        }

        /// <summary>
        /// Reads multipart/form-data as Latin-1 so one char is one byte; each part with a filename
        /// is kept as (name, size).
        /// </summary>
        private Response Upload(byte[] body, string contentType)
        {
            Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                return Response.Text(400, "Bad Request");
            }
            int count = 0;
            foreach (string part in Encoding.Latin1.GetString(body).Split("--" + boundary.Groups[1].Value))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                Match fileName = Regex.Match(headerEnd < 0 ? "" : part.Substring(0, headerEnd), "filename=\"?([^\";\r\n]*)");
                if (fileName.Success)
                {
                    string content = part.Substring(headerEnd + 4);
                    long size = content.EndsWith("\r\n") ? content.Length - 2 : content.Length;
                    string name = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(fileName.Groups[1].Value));
                    if (name.StartsWith("flaky") && ++_flakyUploads % 2 == 1)
                    {
                        return Response.Text(503, "Service Unavailable");
                    }
                    _uploads.Add(new KeyValuePair<string, long>(name, size));
                    count++;
                }
            }
            return count > 0 ? Response.Text(200, "OK") : Response.Text(400, "Bad Request");
        }

        /// <summary>"a=1&amp;b" gives (a, 1) and (b, null), URL-decoded, in order.</summary>
        internal static List<KeyValuePair<string, string>> ParseForm(string body)
        {
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                form.Add(eq < 0
                    ? new KeyValuePair<string, string>(HttpUtility.UrlDecode(pair), null)
                    : new KeyValuePair<string, string>(HttpUtility.UrlDecode(pair.Substring(0, eq)), HttpUtility.UrlDecode(pair.Substring(eq + 1))));
            }
            return form;
        }
    }
}
