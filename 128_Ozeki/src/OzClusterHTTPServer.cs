using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Ozeki
{
    /// <summary>
    /// Request to the cluster service of this node, as the cluster manager handles it.
    /// </summary>
    public class OzHttpRequestEventArgs : EventArgs
    {
        public HttpListenerRequest Request { get; private set; }

        public OzHttpRequestEventArgs(HttpListenerRequest request)
        {
            Request = request;
        }
    }

    /// <summary>
    /// The cluster service of this node: an HTTP listener on the port of this computer in the
    /// Computers list, answering the other nodes' keep-alive, config and file requests
    /// (?action=...) through the cluster manager.
    /// </summary>
    public class OzClusterHTTPServer
    {
        private static OzClusterHTTPServer _instance;
        private static readonly object _sync = new object();

        public static OzClusterHTTPServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterHTTPServer();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly object _startLock = new object();
        private HttpListener _listener;

        /// <summary>
        /// The port listened on; 0 while the service does not run.
        /// </summary>
        public int Port { get; private set; }

        public bool IsRunning
        {
            get { return _listener != null; }
        }

        private OzClusterHTTPServer()
        {
            // A computer added to the list may be this one: the service starts for it then.
            OzClusterComputerManager.Instance.OnItemAdded += (s, e) => Start();
            OzClusterComputerManager.Instance.OnItemUpdated += (s, e) => Start();
        }

        /// <summary>
        /// Listens on the port of the first computer of this machine in the Computers list whose
        /// port is free (a port another cluster service of this machine holds belongs to that
        /// node). Does nothing while it runs or while no computer of the list is this machine.
        /// </summary>
        public void Start()
        {
            lock (_startLock)
            {
                if (_listener != null)
                {
                    return;
                }
                foreach (OzClusterComputer computer in OzClusterComputerManager.Instance.LocalComputers())
                {
                    HttpListener listener = new HttpListener();
                    listener.Prefixes.Add("http://+:" + computer.Port + "/");
                    try
                    {
                        listener.Start();
                    }
                    catch (Exception ex)
                    {
                        listener.Close();
                        OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster port " + computer.Port + " is not free: " + ex.Message);
                        continue;
                    }
                    _listener = listener;
                    Port = computer.Port;
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Info, "Cluster service listening on port " + Port + ".");
                    Task.Run(() => listen(listener));
                    return;
                }
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster service not started: no computer of the Computers list is this computer.");
            }
        }

        public void Stop()
        {
            lock (_startLock)
            {
                if (_listener == null)
                {
                    return;
                }
                try
                {
                    _listener.Close();
                }
                catch { }
                _listener = null;
                Port = 0;
            }
        }

        private async Task listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => handle(context));
            }
        }

        private void handle(HttpListenerContext context)
        {
            int status = 200;
            string response;
            try
            {
                if (!OzClusterManager.Instance.HandleRequest(new OzHttpRequestEventArgs(context.Request), out response))
                {
                    status = 400;
                    response = "Ozeki cluster service.";
                }
            }
            catch (Exception ex)
            {
                status = 500;
                response = ex.Message;
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Cluster request failed: " + ex.Message);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(response ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch { }
        }
    }
}
