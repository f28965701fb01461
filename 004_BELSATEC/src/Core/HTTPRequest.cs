/*
 * Sends a GET or POST through an HttpWebRequest made by the client HTTP stack, with retries,
 * persisted cookies and upload progress. Get and Post reset the per-call state in _requestData and
 * call DoRequest, which builds the request, attaches a static cookie container shared by all
 * instances, and then asks for the response either directly or after a chain of asynchronous body
 * writes. Responses with status 0 or at least 500 are retried after RetryDelay seconds by a
 * one-shot Timer that runs DoRequest again, up to RetryTimes attempts. Outcomes are raised as
 * HTTPResponse or HTTPError through Server.Current.Dispatcher, and response cookies with an expiry
 * are saved under the "Cookies" key of isolated storage site settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Threading;

namespace BELSATEC.Core
{
  /// <summary>
  /// This class provides full access to low-level HTTP messaging that is not possible with the WebClient class.
  /// </summary>
  public class HTTPRequest
	{
    /// <summary>
    /// These events are queued through Server.Current.Dispatcher.BeginInvoke; the one exception is
    /// the HTTPResponse raised by Abort when it cancels a pending retry, which fires on the
    /// caller's thread.
    /// </summary>
    public event EventHandler<HTTPResponseArgs> HTTPResponse;
    public event EventHandler<HTTPProgressionArgs> HTTPProgression;
    public event EventHandler<HTTPErrorArgs> HTTPError;
    /// <summary>
    /// Largest chunk read from a Stream body part for one write: 131072 bytes, which is 128 KiB.
    /// </summary>
    private readonly int BufferSize = 131072;
    private Dictionary<string, string> _headers;
    private HTTPRequestData _requestData;
    /// <summary>
    /// Cookies the shared container held for URI when the request was built; StoreCookies compares
    /// them with the container after the response.
    /// </summary>
    private CookieCollection _requestCookies;

    public HTTPRequest(Uri uri)
    {
      Method = "GET";
      URI = uri;
      _headers = new Dictionary<string, string>();
      // With 9, FailureCount becomes 9 on the ninth failure and 9 < 9 is false, so there are at
      // most nine attempts in all.
      RetryTimes = 9;
      RetryDelay = 2;
      AllowReadStreamBuffering = true;
      AllowWriteStreamBuffering = true;
    }

    public string Method { get; set; }

    public Uri URI { get; set; }

    public Dictionary<string, string> Headers
    {
      get { return _headers; }
    }

    /// <summary>
    /// Maximum number of times that the client is going to try to reexecute this request after some failure.
    /// </summary>
    public ushort RetryTimes { get; set; }

    /// <summary>
    /// Delay, in seconds, between two tries.
    /// </summary>
    public ushort RetryDelay { get; set; }

    public bool AllowReadStreamBuffering { get; set; }

    public bool AllowWriteStreamBuffering { get; set; }

    public void Get()
    {
      // A null BodyParts makes DoRequest skip the request stream and ask for the response at once.
      _requestData.BodyParts = null;
      _requestData.PartIndex = 0;
      _requestData.BytesSent = 0;
      _requestData.TotalBytes = 0;
      _requestData.StreamBuffer = null;
      // FailureCount is reset only here and in the Post overloads, so retries add up against
      // RetryTimes across the whole call.
      _requestData.FailureCount = 0;
      DoRequest();
    }

    public void Post(byte[] body)
    {
      _requestData.BodyParts = new object[] { body };
      _requestData.PartIndex = 0;
      _requestData.BytesSent = 0;
      _requestData.TotalBytes = 0;
      _requestData.StreamBuffer = null;
      _requestData.FailureCount = 0;
      DoRequest();
    }

    /// <summary>
    /// Each part must be a byte[] or a Stream; any other type makes ComputeContentLength throw
    /// InvalidOperationException before anything is sent.
    /// </summary>
    public void Post(params object[] bodyParts)
    {
      _requestData.BodyParts = bodyParts;
      _requestData.PartIndex = 0;
      _requestData.BytesSent = 0;
      _requestData.TotalBytes = 0;
      _requestData.StreamBuffer = null;
      _requestData.FailureCount = 0;
      DoRequest();
    }

    /// <summary>
    /// Runs for the first attempt and again from RetryTimerCallback, creating a new HttpWebRequest
    /// each time.
    /// </summary>
    private void DoRequest()
    {
      _requestData.WebRequest = WebRequestCreator.ClientHttp.Create(URI) as HttpWebRequest;
      _requestData.WebRequest.AllowReadStreamBuffering = AllowReadStreamBuffering;
      _requestData.WebRequest.AllowWriteStreamBuffering = AllowWriteStreamBuffering;
      // The container is static, so cookies received by one request are sent by later requests of
      // any instance.
      _requestData.WebRequest.CookieContainer = LoadCookies();
      _requestCookies = _requestData.WebRequest.CookieContainer.GetCookies(URI);
      _requestData.WebRequest.Method = Method;
      AddHeaders(_requestData.WebRequest);
      if (_requestData.BodyParts == null)
        _requestData.WebRequest.BeginGetResponse(BeginGetResponse, null);
      else
      {
        // The length is fixed before writing, so Stream parts must report Length and be seekable;
        // each is sent whole from its start, on a retry too.
        foreach (var stream in _requestData.BodyParts.OfType<Stream>())
          stream.Position = 0;
        // A 10-byte array plus a Stream of Length 100 give ContentLength 110; TotalBytes keeps the
        // figure for progress events.
        _requestData.WebRequest.ContentLength = _requestData.TotalBytes = ComputeContentLength(_requestData.BodyParts);
        _requestData.WebRequest.BeginGetRequestStream(BeginGetRequestStream, null);
      }
    }

    static long ComputeContentLength(object[] parts)
    {
      long length = 0;
      foreach (var part in parts)
      {
        byte[] bytes = part as byte[];
        if (bytes != null)
          length += bytes.Length;
        else
        {
          var stream = part as Stream;
          if (stream != null)
            length += stream.Length;
          else
            throw new InvalidOperationException(String.Format("Don't know how to sent an object of type {0}", part.GetType()));
        }
      }
      return length;
    }

    public class PersistentCookie
    {
      public PersistentCookie() { }

      public PersistentCookie(Uri uri, Cookie c)
      {
        URI = uri.AbsoluteUri;
        Name = c.Name;
        Value = c.Value;
        Domain = c.Domain;
        Path = c.Path;
        Expires = c.Expires;
        Secure = c.Secure;
      }

      public PersistentCookie(string name, string domain, string path)
      {
        Name = name;
        Domain = domain;
        Path = path;
      }

      public string URI;
      public string Name;
      public string Value;
      public string Domain;
      public string Path;
      public DateTime Expires;
      public bool Secure;
    }

    /// <summary>
    /// Two stored cookies are the same entry when Name, Domain and Path all match; hashing on Name
    /// alone agrees with that, since equal entries share a name.
    /// </summary>
    class CookieComparer : IEqualityComparer<PersistentCookie>
    {
      public bool Equals(PersistentCookie x, PersistentCookie y)
      {
        return x.Name == y.Name && x.Domain == y.Domain && x.Path == y.Path;
      }

      public int GetHashCode(PersistentCookie obj)
      {
        return obj.Name.GetHashCode();
      }
    }

    static CookieContainer _siteCookieContainer;

    /// <summary>
    /// Persisted cookies keyed through CookieComparer; null when none are stored.
    /// </summary>
    static HashSet<PersistentCookie> _storedApplicationCookies;

    /// <summary>
    /// Builds the shared container once, on first use, filling it from isolated storage when that
    /// is enabled and a "Cookies" entry exists; later calls return the same container.
    /// </summary>
    public static CookieContainer LoadCookies()
    {
      if (_siteCookieContainer == null)
      {
        _siteCookieContainer = new CookieContainer();
        // From the 2.0 version on, Silverlight doesn't allow to retrieve the cookies stored by the browser.
        // We had to implement our own cookie management.
        HashSet<PersistentCookie> storedCookies;
        if (IsolatedStorageFile.IsEnabled && IsolatedStorageSettings.SiteSettings.TryGetValue("Cookies", out storedCookies))
        {
          _storedApplicationCookies = new HashSet<PersistentCookie>(storedCookies, new CookieComparer());
          foreach (var aCookie in _storedApplicationCookies)
          {
            Uri uri = new Uri(aCookie.URI);
            // A cookie whose domain equals the host of the URI it came from is rebuilt without a
            // domain, so it is tied to that host; otherwise its stored domain is kept.
            var cookie = uri.Host == aCookie.Domain ? new Cookie(aCookie.Name, aCookie.Value, aCookie.Path) : new Cookie(aCookie.Name, aCookie.Value, aCookie.Path, aCookie.Domain);
            cookie.Expires = aCookie.Expires;
            cookie.Secure = aCookie.Secure;
            _siteCookieContainer.Add(uri, cookie);
          }
        }
      }

      return _siteCookieContainer;
    }

    static void StoreCookies(Uri URI, CookieCollection requestCookies, CookieCollection newCookies)
    {
      if (IsolatedStorageFile.IsEnabled)
      {
        bool storageNeedsUpdate = false;
        // A cookie that was sent but is no longer, by reference, among the container's current
        // cookies for URI is dropped from storage under its Name, Domain and Path key.
        if (_storedApplicationCookies != null && _storedApplicationCookies.Count > 0)
        {
          var currentCookies = _siteCookieContainer.GetCookies(URI);
          foreach (Cookie c in requestCookies)
            if (!currentCookies.OfType<Cookie>().Any(e => ReferenceEquals(e, c)))
            {
              _storedApplicationCookies.Remove(new PersistentCookie(c.Name, c.Domain, c.Path));
              storageNeedsUpdate = true;
            }
        }
        // Only unexpired cookies with an explicit expiry are persisted; session cookies, whose
        // Expires is DateTime.MinValue, stay in memory only.
        foreach (Cookie c in newCookies.OfType<Cookie>().Where(e => !e.Expired && e.Expires != DateTime.MinValue))
        {
          if (_storedApplicationCookies == null)
            _storedApplicationCookies = new HashSet<PersistentCookie>(new CookieComparer());
          _storedApplicationCookies.Add(new PersistentCookie(URI, c));
          storageNeedsUpdate = true;
        }

        if (storageNeedsUpdate)
        {
          // When the set ends up empty, the settings key is removed and the field goes back to
          // null.
          if (_storedApplicationCookies.Count > 0)
          {
            IsolatedStorageSettings.SiteSettings["Cookies"] = _storedApplicationCookies;
            IsolatedStorageSettings.SiteSettings.Save();
          }
          else
          {
            _storedApplicationCookies = null;
            IsolatedStorageSettings.SiteSettings.Remove("Cookies");
            IsolatedStorageSettings.SiteSettings.Save();
          }
        }
      }
    }

    void AddHeaders(HttpWebRequest webRequest)
    {
      // Accept and Content-Type are routed to the request's own properties; every other key goes
      // into its Headers collection.
      foreach (var kv in Headers)
      {
        if (kv.Key == "Accept")
          webRequest.Accept = kv.Value;
        else if (kv.Key == "Content-Type")
          webRequest.ContentType = kv.Value;
        else
          webRequest.Headers[kv.Key] = kv.Value;
      }
    }

    // Request is ready to write body
    void BeginGetRequestStream(IAsyncResult result)
    {
      // A WebException while opening the request stream is reported as a null response, which
      // listeners see as RequestCanceled, with no retry; other exceptions raise HTTPError.
      try
      {
        _requestData.RequestStream = _requestData.WebRequest.EndGetRequestStream(result);

        // Write the post body
        WriteNextBodyPart();
      }
      catch (WebException)
      {
        ReportResponse(null);
      }
      catch (Exception ex)
      {
        ReportError(ex);
      }
    }

    /// <summary>
    /// Returns true when it has started a write, false once every part is sent. A byte[] part goes
    /// out in one write and the index moves on at once; a Stream part is read chunk by chunk into
    /// one reused buffer, and the index moves on only when Read returns 0.
    /// </summary>
    bool WriteNextBodyPart()
    {
      while (_requestData.PartIndex < _requestData.BodyParts.Length)
      {
        object part = _requestData.BodyParts[_requestData.PartIndex];
        byte[] bytes = part as byte[];
        if (bytes != null)
        {
          _requestData.PartIndex++;
          // BytesSent counts the chunk before its write starts, so the progress event raised after
          // EndWrite includes it.
          _requestData.BytesSent += bytes.Length;
          _requestData.RequestStream.BeginWrite(bytes, 0, bytes.Length, BodyBeginWrite, null);
          return true;
        }
        var stream = part as Stream;
        if (stream != null)
        {
          if (_requestData.StreamBuffer == null)
            _requestData.StreamBuffer = new byte[BufferSize];
          // A 300,000-byte stream goes out as 131072, 131072 and 37856 bytes, then a read of 0
          // moves to the next part.
          int count = stream.Read(_requestData.StreamBuffer, 0, BufferSize);
          if (count > 0)
          {
            _requestData.BytesSent += count;
            _requestData.RequestStream.BeginWrite(_requestData.StreamBuffer, 0, count, BodyBeginWrite, null);
            return true;
          }
          _requestData.StreamBuffer = null;
          _requestData.PartIndex++;
        }
      }

      return false;
    }

    // Stream is ready for a block of body
    void BodyBeginWrite(IAsyncResult result)
    {
      // The next chunk is read into StreamBuffer only after EndWrite, so a buffer still being
      // written is never refilled.
      try
      {
        _requestData.RequestStream.EndWrite(result);
        Server.Current.Dispatcher.BeginInvoke(
          () => HTTPProgression?.Invoke(this, new HTTPProgressionArgs(_requestData.BytesSent, _requestData.TotalBytes)));
        // When nothing is left to write, the request stream is closed before asking for the
        // response.
        if (!WriteNextBodyPart())
        {
          _requestData.RequestStream.Close();
          _requestData.RequestStream = null;
          _requestData.WebRequest.BeginGetResponse(BeginGetResponse, null);
        }
      }
      catch (WebException)
      {
        _requestData.RequestStream?.Close();
        _requestData.RequestStream = null;
        ReportResponse(null);
      }
      catch (Exception ex)
      {
        ReportError(ex);
      }
    }

    // Response ready
    void BeginGetResponse(IAsyncResult result)
    {
      try
      {
        // A non-success status usually arrives as a WebException carrying the response, which is
        // handled below.
        ReportResponse(_requestData.WebRequest.EndGetResponse(result) as HttpWebResponse);
      }
      catch (WebException wex)
      {
        HttpWebResponse response = wex.Response as HttpWebResponse;
        // A cancel from Abort is reported at once; other failures are retried when RetryRequest
        // allows, otherwise the carried response, for example a 404, is delivered as HTTPResponse.
        if (wex.Status == WebExceptionStatus.RequestCanceled || !RetryRequest(response))
          ReportResponse(response);
      }
      catch (ArgumentNullException anex)
      {
        // This case is retried as if no response had come back, and becomes HTTPError once the
        // retries run out.
        if (!RetryRequest(null))
          ReportError(anex);
      }
      catch (Exception ex)
      {
        ReportError(ex);
      }
    }

    void ReportResponse(HttpWebResponse response)
    {
      // Clearing WebRequest keeps a later Abort from aborting a request that has already finished.
      _requestData.WebRequest = null;
      Server.Current.Dispatcher.BeginInvoke(() =>
      {
        if (response != null)
        {
          // Cookies are saved only when there is a response, and on the dispatcher thread, like
          // the event.
          StoreCookies(URI, _requestCookies, response.Cookies);
        }
        HTTPResponse?.Invoke(this, new HTTPResponseArgs(this, response));
      });
    }

    void ReportError(Exception ex)
    {
      Server.Current.Dispatcher.BeginInvoke(() => HTTPError?.Invoke(this, new HTTPErrorArgs(this, ex)));
    }

    bool RetryRequest(HttpWebResponse response)
    {
      // For 503 or a missing response the request is retried while attempts remain; for 404 it
      // returns false and the caller reports the response.
      if (StatusCode(response) >= 500 || StatusCode(response) == 0)
        if (++_requestData.FailureCount < RetryTimes)
        {
          _requestData.WebRequest = null;
          // One-shot timer: due after RetryDelay * 1000 ms, 2000 for the default, with no period;
          // the field lets Abort cancel it.
          _retryTimer = new Timer(RetryTimerCallback, null, RetryDelay * 1000, Timeout.Infinite);
          return true;
        }
      return false;
    }

    Timer _retryTimer;

    void RetryTimerCallback(object state)
    {
      // Returns early when Abort has already taken the timer.
      if (!CleanRetryTimer())
        return;
      // FailureCount is kept; DoRequest rewinds any Stream parts before they are sent again.
      _requestData.PartIndex = 0;
      _requestData.BytesSent = 0;
      _requestData.TotalBytes = 0;
      _requestData.StreamBuffer = null;
      DoRequest();
    }

    /// <summary>
    /// Takes the timer atomically, so of Abort and the timer callback only one goes on; false when
    /// the other took it first.
    /// </summary>
    bool CleanRetryTimer()
    {
      Timer timer = Interlocked.Exchange(ref _retryTimer, null);
      if (timer != null)
        timer.Dispose();
      return timer != null;
    }

    int StatusCode(HttpWebResponse response)
    {
      // Gives 0 when there is no response or its StatusDescription is empty, so RetryRequest
      // treats both as failures worth retrying.
      return response == null || String.IsNullOrEmpty(response.StatusDescription) ? 0 : (int) response.StatusCode;
    }

    public void Abort()
    {
      // A pending retry is cancelled and reported as a null response; an in-flight request is
      // aborted, and its callback then reports RequestCanceled.
      if (CleanRetryTimer())
        HTTPResponse?.Invoke(this, new HTTPResponseArgs(this, null));
      if (_requestData.WebRequest != null)
        _requestData.WebRequest.Abort();
    }

    public delegate void HTTPResponseHandler(object sender, HTTPResponseArgs response);

    public class HTTPResponseArgs : EventArgs
    {
      private HTTPRequest _request;
      private HttpWebResponse _response;

      public HTTPResponseArgs(HTTPRequest request, HttpWebResponse response)
      {
        _request = request;
        _response = response;
      }

      /// <summary>
      /// True for any null response: Abort, a cancel, a failure while writing the body, or a failed
      /// attempt with no response.
      /// </summary>
      public bool RequestCanceled
      {
        get { return _response == null; }
      }

      public HTTPRequest HTTPRequest
      {
        get { return _request; }
      }

      public int Status
      {
        get { return _request.StatusCode(_response); }
      }

      /// <summary>
      /// These members read _response directly, so they make sense only when RequestCanceled is
      /// false.
      /// </summary>
      public string StatusText
      {
        get { return _response.StatusDescription; }
      }

      public string ContentType
      {
        get { return _response.ContentType; }
      }

      public long ContentLength
      {
        get { return _response.ContentLength; }
      }

      public string Body
      {
        get
        {
          // Rewinds before reading, so the stream must support seeking, as with read buffering;
          // the whole body is read as text.
          var stream = _response.GetResponseStream();
          stream.Seek(0, SeekOrigin.Begin);
          return new StreamReader(stream).ReadToEnd();
        }
      }

      public Stream BodyStream
      {
        get
        {
          var stream = _response.GetResponseStream();
          // Rewinds only when read buffering was requested; otherwise the stream is returned as it
          // is.
          if (_request.AllowReadStreamBuffering)
            stream.Seek(0, SeekOrigin.Begin);
          return stream;
        }
      }

      public string Header(string name)
      {
        return _response.Headers[name];
      }

      public void Abort()
      {
        _response.Close();
      }
    }

    public delegate void HTTPErrorHandler(object sender, HTTPErrorArgs error);

    public class HTTPProgressionArgs : EventArgs
    {
      public HTTPProgressionArgs(long bytesSent, long totalBytes)
      {
        BytesSent = bytesSent;
        TotalBytes = totalBytes;
      }

      public long BytesSent { get; private set; }

      public long TotalBytes { get; private set; }
    }

    public class HTTPErrorArgs : EventArgs
    {
      private HTTPRequest _request;
      private Exception _exception;

      public HTTPErrorArgs(HTTPRequest request, Exception ex)
      {
        _request = request;
        _exception = ex;
      }

      public HTTPRequest HTTPRequest
      {
        get { return _request; }
      }

      public Exception Exception
      {
        get { return _exception; }
      }
    }

    /// <summary>
    /// A mutable struct changed in place through the _requestData field; copying it into a local
    /// would drop the updates.
    /// </summary>
    struct HTTPRequestData
    {
      public HttpWebRequest WebRequest;
      public object[] BodyParts;
      public int PartIndex;
      public Stream RequestStream;
      public long BytesSent;
      public long TotalBytes;

      public byte[] StreamBuffer;
      public int FailureCount;
    }
  }
}
