/*
 * Runs an HTTP server on a free loopback port that records each request's form-encoded body as a
 * dictionary in Requests. It answers each request with "errorcode=0&id=gr-N", counting N from 1.
 * The constructor picks the port, starts the listener and runs Serve in the background; Dispose
 * closes the listener, which ends Serve.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Server.Tests;

/// <summary>
/// An SMS service provider's HTTP API on 127.0.0.1 (Galrotro's form-encoded interface): it records
/// each request's form fields and answers "errorcode=0&amp;id=gr-N" as the provider does.
/// </summary>
public sealed class ProviderStandIn : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private int _count;
    public readonly List<Dictionary<string, string>> Requests = new();
    public readonly string Url;

    public ProviderStandIn()
    {
        // Binding to port 0 lets the OS choose a free port, which is read and released for the
        // listener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/sms";
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext c;
            // After Close, GetContextAsync throws, and that ends the loop.
            try { c = await _listener.GetContextAsync(); } catch { return; }
            string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
            // Split('=', 2) keeps any '=' inside a value; a field without '=' is stored with an
            // empty value.
            var fields = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
            // Locked because the tests read Requests from other threads.
            lock (Requests) Requests.Add(fields);
            byte[] answer = Encoding.UTF8.GetBytes("errorcode=0&id=gr-" + Interlocked.Increment(ref _count));
            c.Response.ContentType = "text/plain";
            c.Response.OutputStream.Write(answer);
            c.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
