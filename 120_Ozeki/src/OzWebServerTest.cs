/*
 * Runs a small HTTP server on HttpListener that answers every request with a string from a
 * caller-supplied delegate. The constructor checks its arguments, registers the prefixes and
 * starts listening at once, so requests can wait before Run is called. Run queues one thread-pool
 * loop that blocks on GetContext and passes each context to its own pool work item. That work item
 * calls the responder and writes the result as a UTF-8 body. Stop stops and closes the listener,
 * which ends the loop because IsListening turns false or the blocked GetContext throws, and that
 * exception is swallowed.
 */
using System;
using System.Net;

namespace Ozeki
{
    // This class demonstrates a simple 
    // HTTP server which uses some of the 
    // WebRequest stuff.
    public class OzWebServerTest
    {
        private readonly Func<HttpListenerRequest, string> _responderMethod;
        private readonly HttpListener _listener = new HttpListener ();
        public OzWebServerTest(string[] prefixes, Func<HttpListenerRequest, string> method)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException(
                    "Needs Windows XP SP2, Server 2003 or later.");
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");
            // A null responder is rejected through a throw expression, so _responderMethod is
            // never null after construction.
            _responderMethod = method ?? throw new ArgumentException("method");
            foreach (string s in prefixes)
                _listener.Prefixes.Add (s);
            _listener.Start();
        }
        /// <summary>
        /// Lets callers pass the responder first and the prefixes as a params list; it forwards to
        /// the constructor above.
        /// </summary>
        public OzWebServerTest(Func<HttpListenerRequest, string> method, params string[] prefixes)
            : this (prefixes, method)
        {
        }


        public void Run()
        {
            System.Threading.ThreadPool.QueueUserWorkItem (
                (o) => {
                    try {
                        while (_listener.IsListening) {
                            // GetContext is evaluated as the state argument before the item is
                            // queued, so the accept loop blocks here until a request arrives.
                            System.Threading.ThreadPool.QueueUserWorkItem(
                                (c) => {
                                    var ctx = c as HttpListenerContext;
                                    try {
                                        string str = _responderMethod(ctx.Request);
                                        byte[] buf = System.Text.Encoding.UTF8.GetBytes ( str);
                                        // The length is taken from the encoded bytes, not the
                                        // string length: "é" is one char but two UTF-8 bytes.
                                        ctx.Response.ContentLength64 = buf.Length;
                                        // If the responder throws, nothing is written, and the
                                        // finally block still closes the stream, so the client
                                        // gets an empty response.
                                        ctx.Response.OutputStream.Write (buf, 0, buf.Length);
                                    } catch { } finally  {
                                        // always close the stream
                                        ctx.Response.OutputStream.Close(); 
                                    }
                                }, _listener.GetContext ());
                        }
                    } catch { } // suppress any exceptions
                });
        }

        public void Stop()
        {
            try {
                _listener.Stop();
                _listener.Close();
            } catch {}
        }
    }
}
