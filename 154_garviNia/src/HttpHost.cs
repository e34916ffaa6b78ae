/*
 * Runs a small HTTP server on HttpListener. Configure binds a URL prefix and the owning Main, and
 * Start launches a background thread that blocks on GetContext and queues each request to the
 * thread pool. ProcessRequest reads the body, optionally logs it, and raises ContextReceived
 * synchronously. It then writes a reply body only when the current template calls for one, and
 * always closes the response. The reply therefore waits until every ContextReceived handler has
 * returned.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace garviNia
{
  internal class HttpHost
  {
    private string _url;
    private Thread _clientListener;
    /// <summary>
    /// Read by the listener thread's loop condition and written by Start and Stop on other threads.
    /// </summary>
    private volatile bool _running;
    public event EventHandler<HttpContext> ContextReceived;
    private Main _provider;
    private System.Net.HttpListener _httpListener;

    public bool Running
    {
      get { return _running; }
    }

    public HttpHost()
    {
    }

    public void Configure(Main provider, string url)
    {
      _url = url;
      _provider = provider;
      _httpListener = new System.Net.HttpListener();
      _httpListener.Prefixes.Add(url);
    }

    public void Start()
    {
      _httpListener.Start();
      _clientListener = new Thread(ClientListener);
      // The flag is set before the thread starts, so the loop condition holds when the first
      // iteration ends.
      _running = true;
      _clientListener.Start();
    }

    public void Stop()
    {
      // Stopping the listener makes the blocked GetContext throw and lets IsListening turn false,
      // which ends the loop.
      _httpListener.Stop();
      _clientListener.Abort();
      _running = false;
    }

    private void ClientListener()
    {
      do
      {
        try
        {
          // Leaves the loop once the listener is stopped or has no prefixes.
          if (_httpListener.IsListening && _httpListener.Prefixes.Count > 0)
          {
            HttpListenerContext context = _httpListener.GetContext();
            // Process each request on the thread pool...
            ThreadPool.QueueUserWorkItem(ProcessRequest, context);
          }
          else
          {
            break;
          }
        }
        catch (ThreadAbortException)
        {
          break;
        }
        catch
        {
          // ignored
        }
      } while (_running);
    }

    private void ProcessRequest(object listenerContext)
    {
      // Let's take the context...
      var context = (HttpListenerContext)listenerContext;

      // Getting the received data...
      var receiveStream = new MemoryStream();
      string httpBody = String.Empty;
      // HttpListener exposes Stream.Null when a request has no body, and the body then stays
      // empty.
      if (context.Request.InputStream != Stream.Null)
      {
        using (var reader = new BinaryReader(context.Request.InputStream))
        {
          // Chunks are collected as raw bytes and decoded once at the end, so a multi-byte UTF-8
          // character split across two 1024-byte reads still decodes correctly.
          byte[] read = new byte[1024];
          int offset;
          while ((offset = reader.Read(read, 0, read.Length)) > 0)
            receiveStream.Write(read, 0, offset);
        }
        httpBody = Encoding.UTF8.GetString(receiveStream.ToArray());
      }

      if (_provider.SmsServer.CanLogComm)
      {
        // The log entry consists of the request line, the raw header block and the body.
        String tempMsg = context.Request.HttpMethod + " " + context.Request.Url?.ToString() + " HTTP/" + context.Request.ProtocolVersion + "\r\n";
        tempMsg += context.Request.Headers;
        tempMsg += httpBody;
        _provider.SmsServer.Logwriter.Log("->", tempMsg);
      }

      // Call the OnContextReceived event...
      var httpContext = new HttpContext
      {
        HttpBody = httpBody
      };
      OnContextReceived(httpContext);

      string response;

      // Sending http response if it's necessary...
      if (!string.IsNullOrEmpty(response = GetResponseBody()))
      {
        WriteResponse(context, response);
      }
      // Without a body the reply is an empty 200.
      context.Response.Close();
    }

    /// <summary>
    /// ContentLength64 must be set before anything is written to OutputStream. Content-Type comes
    /// from the provider's OutgoingResponse setting.
    /// </summary>
    private void WriteResponse(HttpListenerContext context, string response)
    {
      // Serialize and send response...
      byte[] responseBytes = Encoding.UTF8.GetBytes(response);
      //Dump a server header
      context.Response.Headers.Add("Server", _provider.SmsServer.ProductName + " HTTP Server");
      context.Response.ContentLength64 = responseBytes.Length;
      context.Response.Headers.Add("Content-Type", _provider.OutgoingResponse);
      context.Response.Headers.Add("Server", _provider.SmsServer.ProductName + "/" + _provider.SmsServer.ProductVersion);
      context.Response.OutputStream.Write(responseBytes, 0, responseBytes.Length);
    }

    private void OnContextReceived(HttpContext e)
    {
      EventHandler<HttpContext> handler = ContextReceived;
      if (handler != null)
        handler(this, e);
    }

    private string GetResponseBody()
    {
      // Only the GalrotroHu template gets a reply body; every other template gets null.
      if(_provider.CurrentTemplate == Template.InfoBlast)
        return null;

      // Galrotro.hu nem hajlando kezelni a mukodes kozbeni timeoutot es errorokat, ezert
      // itt mindig sikeresnek jeloljuk meg az uzenetet...
      if( _provider.CurrentTemplate == Template.GalrotroHu)
        return "errorcode=0&errormsg=";

      // Egyebkent nem kuldunk response-t...
      return null;
    }
  }
}
