/*
 * Sends one HTTP request without blocking the caller and reports the outcome through events.
 * Configure sets the timeout, BuildRequest prepares the request and stores it in instance fields,
 * and Send starts it. Send picks a GET or POST path, and both start BeginGetResponse and register
 * a thread-pool wait that fires after the timeout. A completed response becomes a Response object
 * followed by ResponseReceived. A timeout, an abort or any failure raises RequestTimedOut instead.
 * The _timedOut flag keeps a timed-out request from raising that event a second time. Each
 * instance holds a single request, because BuildRequest overwrites the shared fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace garviNia
{
  public class HttpAsyncSender
  {
    private HttpWebRequest _request;
    private HttpWebResponse _response;

    private Stream _responseStream;
    /// <summary>
    /// Assigned in the response callback just before ResponseReceived is raised, so handlers read
    /// it from the sender.
    /// </summary>
    public Response Response;

    private string _parameters;
    private string _uri;
    private int _defaultTimeout;

    private readonly object _lockObj;
    /// <summary>
    /// Written on the thread-pool timeout thread and read on the response-callback thread, hence
    /// volatile.
    /// </summary>
    private volatile bool _timedOut;

    #region Events
    public event EventHandler ResponseReceived;
    public event EventHandler RequestTimedOut;
    #endregion Events

    public HttpAsyncSender()
    {
      // 30000 ms, or 30 s, serves both as HttpWebRequest.Timeout and as the wait interval for the
      // asynchronous timeout.
      _defaultTimeout = 30000;
      _responseStream = null;
      _lockObj = new object();
    }

    /// <summary>
    /// Must run before BuildRequest, because the timeout is copied into the request at build time.
    /// The wait registration in Send reads it again.
    /// </summary>
    public void Configure(int timeout)
    {
      _defaultTimeout = timeout;
    }

    /// <summary>
    /// Returns false with errorMessage set when Basic credentials or proxy settings are incomplete,
    /// or when building throws. Steps run in this order: basic setup, authentication, custom
    /// headers, proxy, client certificate, then HTTPS validation.
    /// </summary>
    public bool BuildRequest(string uri, string httpMethod, string contentType, AuthenticationType type, string username,
                             string password, string proxy, string proxyUsername, string proxyPassword, int proxyPort, string certFile, string certPass,
                             List<String> customHeaders,
                             string body, out string errorMessage)
    {
      // Clears the previous call's request, body and timeout flag so this build starts fresh.
      _request = null;
      _parameters = null;
      _timedOut = false;
      errorMessage = "";

      try
      {
        _request = (HttpWebRequest)WebRequest.Create(uri);

        _request.Method = httpMethod;
        _request.ContentType = contentType;
        _request.Expect = null;
        _request.Timeout = _defaultTimeout;
        // Without keep-alive, the connection closes after the response.
        _request.KeepAlive = false;
        _parameters = body;
        _uri = uri;

        // This is a reference comparison, so only the shared Basic instance matches, for example
        // the one Parse("Basic") returns.
        if (type == AuthenticationType.Basic)
        {
          if(!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
          {
            _request.Credentials = new NetworkCredential(username, password);

            // Sends the header preemptively instead of waiting for a 401 challenge. The user "a"
            // with password "b" gives "Basic YTpi", the base64 of the UTF-8 bytes of "a:b".
            _request.Headers.Add("Authorization: Basic " +
            Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)));
          }
          else
          {
            errorMessage = "No username or password given for Basic authentication";
            return false;
          }
        }
        if(customHeaders != null)
        {
          foreach (string header in customHeaders)
          {
            // Each entry must be a complete "Name: value" line. A malformed entry throws and is
            // reported through the catch below.
            _request.Headers.Add(header);
          }
        }
        if (!string.IsNullOrEmpty(proxy))
        {
          // A proxy needs all three of username, password and a positive port. Supplying only a
          // proxy host fails the build.
          if (!string.IsNullOrEmpty(proxyUsername) && !string.IsNullOrEmpty(proxyPassword) && proxyPort > 0)
          {
            var proxyCredential = new NetworkCredential(proxyUsername, proxyPassword);
            var proxyServer = new WebProxy(proxy, proxyPort);
            proxyServer.BypassProxyOnLocal = true;
            proxyServer.Credentials = proxyCredential;
            _request.Proxy = proxyServer;
          }
          else
          {
            errorMessage = "No username, password or port given for Proxy";
            return false;
          }
        }

        if (!string.IsNullOrEmpty(certFile))
        {
          // An empty password loads the certificate file without one.
          var cert = certPass == "" ? new X509Certificate2(certFile) : new X509Certificate2(certFile, certPass);
          _request.ClientCertificates.Add(cert);
        }

        // The prefix check is case-sensitive, so only URIs starting with lowercase "https:"
        // register the validation handler.
        if (uri.StartsWith("https:"))
        {
          // The handler is added to a process-wide callback; removing it first keeps a single
          // copy across calls.
          ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
          ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        return true;
      }
      catch (Exception e)
      {
        errorMessage = "Error occured while building the http request: " + e.Message;
        return false;
      }
    }

    /// <summary>
    /// Accepts a server certificate only when the default chain and name checks report no SSL
    /// policy errors.
    /// </summary>
    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      return errors == SslPolicyErrors.None;
    }

    /// <summary>
    /// POST goes through SendPost, and any other non-empty method goes through SendGet, which
    /// writes no body. An empty method sends nothing and raises no event.
    /// </summary>
    public void Send()
    {
      if (!string.IsNullOrEmpty(_request.Method))
      {
        if (_request.Method.Equals("POST"))
        {
          SendPost();
        }
        else
        {
          SendGet();
        }
      }
    }

    private void SendGet()
    {
      try
      {
        // The request itself is passed as the wait's state, so TimeoutCallback aborts this request
        // even if _request is replaced later.
        IAsyncResult asyncResult = _request.BeginGetResponse(GetResponseCallback, this);
        // The wait fires once after the timeout and aborts the request; EndGetResponse then fails
        // without raising RequestTimedOut again.
        ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, TimeoutCallback, _request,
                                                       _defaultTimeout, true);
      }
      catch
      {
        // A failure to start is reported as RequestTimedOut, the only failure event this class
        // has.
        _request.Abort();
        OnRequestTimedOut();
      }
    }

    private void SendPost()
    {
      byte[] postdata;

      try
      {
        // ASCII encoding turns any non-ASCII character into '?'. A null body throws here and
        // returns without raising any event.
        postdata = Encoding.ASCII.GetBytes(_parameters);
      }
      catch (Exception)
      {
        // Nothing to log here! It lies in BuildRequest!
        return;
      }

      // Shares its lock with GetResponseCallback, so a fast response cannot run the callback body
      // until this method has left the lock.
      lock (_lockObj)
      {
        try
        {
          // ContentLength has to be set before GetRequestStream opens the body stream.
          _request.ContentLength = postdata.Length;
          using (Stream stream = _request.GetRequestStream())
          {
            stream.Write(postdata, 0, postdata.Length);
          }

          IAsyncResult asyncResult = _request.BeginGetResponse(GetResponseCallback, this);

          ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, TimeoutCallback, _request,
                                                 _defaultTimeout, true);

          return;

        }
        catch
        {
          _request.Abort();
          OnRequestTimedOut();
          return;
        }
      }
    }

    /// <summary>
    /// EndGetResponse throws when the request was aborted or the server answered with an error
    /// status, and those cases end in the catch. The stream and response stay open on success,
    /// because Response.GetData reads and closes them.
    /// </summary>
    private void GetResponseCallback(IAsyncResult asyncResult)
    {
      lock (_lockObj)
      {
        try
        {
          _response = (HttpWebResponse)_request.EndGetResponse(asyncResult);
          _responseStream = _response.GetResponseStream();
          // A null response stream ends the call silently, with neither event raised.
          if (_responseStream == null) return;
          Response = new Response(_response);
          OnResponseReceived();
          return;
        }
        catch
        {
          if (_responseStream != null) _responseStream.Close();
          if (_response != null) _response.Close();
          // Skips the event when TimeoutCallback already reported this request, because its abort
          // is what made EndGetResponse fail.
          if (!_timedOut) OnRequestTimedOut();
          return;
        }
      }
    }

    /// <summary>
    /// timedOut is true only when the interval elapsed before the response handle was signalled. A
    /// completed response calls back with false, and nothing happens here.
    /// </summary>
    private void TimeoutCallback(object state, bool timedOut)
    {
      if (timedOut)
      {
        _timedOut = true;
        var request = state as HttpWebRequest;
        if (request != null)
        {
          request.Abort();
        }
        OnRequestTimedOut();
      }
    }

    private void OnResponseReceived()
    {
      // Copying the delegate first keeps a handler that unsubscribes between the check and the
      // call from causing a null invocation.
      EventHandler eh = ResponseReceived;
      if (eh != null) eh(this, new EventArgs());
    }

    private void OnRequestTimedOut()
    {
      EventHandler eh = RequestTimedOut;
      if (eh != null) eh(this, new EventArgs());
    }
  }
}
