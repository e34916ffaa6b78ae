/*
 * Tests the Cluster app's node logic over loopback HTTP. Peer plays the other node: it records
 * each request in a blocking queue and answers 200. Nodes empties the shared Computers list, adds
 * this computer and the peer, and restores things on dispose. A test creates the Peer first,
 * because its port goes into Nodes, and the usings then dispose them in reverse. Keep-alives are
 * sent by calling SendKeepAlives directly, and Wait polls for the state that should follow.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The Cluster app (128) with this node's cluster service in-process and the other node played by
/// a small HTTP listener of the test, both on 127.0.0.1. The cluster's managers are the program's
/// singletons, so each test puts the computers it needs in the list and takes them out again.
/// </summary>
[Collection("Cluster")]
public class ClusterTests
{
    [Fact]
    public async Task TheClusterServiceAnswersOnThePortOfThisComputer()
    {
        using var peer = new Peer();
        using var nodes = new Nodes(peer.Port);

        using var http = new HttpClient();
        // An empty keep-alive POST to this computer's port reaches the in-process cluster service.
        var reply = await http.PostAsync("http://127.0.0.1:" + nodes.Me.Port + "/?action=keepalive", new StringContent(""));

        Assert.Same(nodes.Me, OzClusterComputerManager.Instance.MyComputer);
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
    }

    [Fact]
    public void AKeepAliveTheOtherNodeAnswersMakesItOnlineAndAMissedOneOffline()
    {
        using var peer = new Peer();
        using var nodes = new Nodes(peer.Port);

        // One keep-alive round. The peer answers 200, so the other node should turn Online.
        OzClusterKeepAliveManager.Instance.SendKeepAlives();
        Wait(() => nodes.Other.State == OzComputerState.Online, 5);
        // Take blocks until the peer has logged the keep-alive it answered.
        Assert.Contains("action=keepalive", peer.Requests.Take().Query);

        // Closing the peer's listener makes the next keep-alive fail, so the node should turn
        // Offline.
        peer.Dispose();
        OzClusterKeepAliveManager.Instance.SendKeepAlives();
        Wait(() => nodes.Other.State == OzComputerState.Offline, 5);
    }

    [Fact]
    public void AFileTheOtherNodePostsIsWrittenOnlyInsideASynchronizedFolder()
    {
        using var peer = new Peer();
        using var nodes = new Nodes(peer.Port);
        string dir = Directory.CreateTempSubdirectory("cluster").FullName;
        var folder = new OzSynchronizedFolder(Directory.CreateDirectory(Path.Combine(dir, "sync")).FullName);
        OzSynchronizedFolderManager.Instance.Add(folder);
        try
        {
            string inside = Path.Combine(dir, "sync", "a.txt");
            // "sync2" starts with the same text as "sync". The file beside it must be refused even
            // though its path shares that prefix.
            string beside = Path.Combine(dir, "sync2", "a.txt");
            // The post goes to this computer's own service, as the other node would send it.
            PostFile(nodes.Me.Port, inside, "synced");
            PostFile(nodes.Me.Port, beside, "not synced");

            Assert.Equal("synced", File.ReadAllText(inside));
            Assert.False(File.Exists(beside));
        }
        finally
        {
            OzSynchronizedFolderManager.Instance.Remove(folder);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void TheMasterSendsAChangedFileOfASynchronizedFolderToTheOtherNode()
    {
        using var peer = new Peer();
        using var nodes = new Nodes(peer.Port);
        string dir = Directory.CreateTempSubdirectory("cluster").FullName;
        var folder = new OzSynchronizedFolder(dir);
        OzSynchronizedFolderManager.Instance.Add(folder);
        // The cluster IP is set before the cluster is started.
        using var clusterIP = new ClusterIP();
        try
        {
            OzClusterKeepAliveManager.Instance.SendKeepAlives();
            OzClusterManager.Instance.Start(OzClusterStartMode.Manual);
            Wait(() => OzClusterManager.Instance.IsStarted, 10);
            // The master sends a change to the nodes online when its next sync runs (a change
            // made before the other node is online goes to nobody).
            Wait(() => nodes.Other.State == OzComputerState.Online, 10);

            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "changed on the master");

            Request sent;
            // Each TryTake waits up to 20 seconds. Keep-alive requests are skipped until a file
            // request arrives or 60 seconds pass.
            var until = DateTime.Now.AddSeconds(60);
            do
            {
                Assert.True(peer.Requests.TryTake(out sent, TimeSpan.FromSeconds(20)), "no file reached the other node");
            } while (!sent.Query.Contains("action=file") && DateTime.Now < until);
            // The path arrives escaped in the query, as PostFile sends it.
            Assert.Contains("path=" + Uri.EscapeDataString(file), sent.Query);
            Assert.Contains("changed on the master", sent.Body);
        }
        finally
        {
            // Stopping the cluster in finally keeps the singleton managers from carrying a running
            // cluster into other tests.
            OzClusterManager.Instance.StopClusterOnLocalComputer();
            OzSynchronizedFolderManager.Instance.Remove(folder);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ASynchronizedFileEntryIsNotRejectedAsADuplicateOfItsOwnStoredCopy()
    {
        // GetTempFileName creates the file, so the entry points at a path that exists.
        string file = Path.GetTempFileName();
        var entry = new OzSynchronizedFolder(file);
        OzSynchronizedFolderManager.Instance.Add(entry);
        try
        {
            var gwf = new OzGPC_SynchronizedFoldersGridWithForm(OzSynchronizedFolderManager.Instance.Grid());
            // CheckConfigIsValid is private and is called through reflection on the entry already
            // stored in the manager.
            var check = typeof(OzGPC_SynchronizedFoldersGridWithForm).GetMethod("CheckConfigIsValid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True((bool)check.Invoke(gwf, new object[] { entry }));
        }
        finally
        {
            OzSynchronizedFolderManager.Instance.Remove(entry);
            File.Delete(file);
        }
    }

    // The slave takes the master role when the master misses a keep-alive.
    [Fact]
    public void TheSlaveBecomesMasterWhenTheMasterMissesAKeepAlive()
    {
        using var peer = new Peer();
        // myPriority 1 gives this computer priority 1 and the peer 1 − 1 = 0. This computer then
        // starts as Slave_1.
        using var nodes = new Nodes(peer.Port, myPriority: 1);
        using var clusterIP = new ClusterIP();
        try
        {
            OzClusterKeepAliveManager.Instance.SendKeepAlives();
            OzClusterManager.Instance.Start(OzClusterStartMode.Manual);
            Wait(() => OzClusterManager.Instance.IsStarted, 10);
            Assert.Equal(OzClusterNodeRole.Slave_1, nodes.Me.CurrentRole);

            // From here on the peer stops answering, so the next keep-alive to the master is
            // missed.
            peer.Dispose();
            OzClusterKeepAliveManager.Instance.SendKeepAlives();

            // The two roles are swapped one after the other.
            Wait(() => nodes.Me.CurrentRole == OzClusterNodeRole.Master && nodes.Other.CurrentRole == OzClusterNodeRole.Slave_1, 10);
            Assert.Equal(OzClusterNodeRole.Master, nodes.Me.CurrentRole);
            Assert.Equal(OzClusterNodeRole.Slave_1, nodes.Other.CurrentRole);
        }
        finally
        {
            OzClusterManager.Instance.StopClusterOnLocalComputer();
        }
    }

    /// <summary>
    /// Sends content as a multipart part named "file", with the target path in the query. Both
    /// calls in the folder test expect 200, so a refused path is dropped without an HTTP error.
    /// </summary>
    private static void PostFile(int port, string path, string content)
    {
        using var http = new HttpClient();
        var file = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
        file.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = "\"" + Path.GetFileName(path) + "\"" };
        using var form = new MultipartFormDataContent { file };
        var reply = http.PostAsync("http://127.0.0.1:" + port + "/?action=file&path=" + Uri.EscapeDataString(path), form).Result;
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
    }

    /// <summary>
    /// Polls every 100 ms, at most seconds × 10 times, then asserts once more. For example, 5
    /// seconds allows 50 polls.
    /// </summary>
    private static void Wait(Func<bool> condition, int seconds)
    {
        for (int i = 0; i < seconds * 10 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// This computer (127.0.0.1, a free port) and the other node (127.0.0.1, the peer's port) in
    /// the Computers list, the cluster service listening on this computer's port.
    /// </summary>
    private sealed class Nodes : IDisposable
    {
        public OzClusterComputer Me { get; }
        public OzClusterComputer Other { get; }

        public Nodes(int peerPort, int myPriority = 0)
        {
            // The service is stopped first. The assertion below then checks that adding the
            // computers left it listening on this computer's port.
            OzClusterHTTPServer.Instance.Stop();
            // Every computer is removed, so only the two added here are in the list.
            OzClusterComputerManager.Instance.Remove(OzClusterComputerManager.Instance.Select().Query());
            Me = new OzClusterComputer { IPAddress = "127.0.0.1", Port = FreePort(), Priority = myPriority };
            // Priorities are 0 and 1 in one order or the other, set by myPriority.
            Other = new OzClusterComputer { IPAddress = "127.0.0.1", Port = peerPort, Priority = 1 - myPriority };
            OzClusterComputerManager.Instance.Add(Me);
            OzClusterComputerManager.Instance.Add(Other);
            Assert.Equal(Me.Port, OzClusterHTTPServer.Instance.Port);
        }

        public void Dispose()
        {
            // Keep-alives and the service stop before the computers leave the list.
            OzClusterKeepAliveManager.Instance.Stop();
            OzClusterHTTPServer.Instance.Stop();
            OzClusterComputerManager.Instance.Remove(new[] { Me, Other });
        }
    }

    /// <summary>
    /// A valid cluster IP address (starting the cluster needs one); the address is not moved on Linux.
    /// </summary>
    private sealed class ClusterIP : IDisposable
    {
        private readonly string _old;

        public ClusterIP()
        {
            // The adapters, which the program reads at start, tell whether this node holds the address;
            // the cluster's timed jobs run on the background job manager.
            OzNetworkInterfaceManager.Instance.ReloadInterfaces();
            // The background job manager is started here because the cluster's timed jobs run on
            // it.
            OzFeatureBackground.Instance.Start();
            var ip = OzClusterIPManager.Instance.FirstIP();
            // The old address is kept so Dispose can put it back.
            _old = ip.IPAddress;
            ip.IPAddress = "192.0.2.250";
        }

        public void Dispose()
        {
            OzClusterIPManager.Instance.FirstIP().IPAddress = _old;
        }
    }

    private record Request(string Query, string Body);

    /// <summary>
    /// The other node's cluster service: answers every request with 200 and keeps what it got.
    /// </summary>
    private sealed class Peer : IDisposable
    {
        /// <summary>
        /// The listener is started by the constructor and stopped only by Dispose.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        public int Port { get; } = FreePort();
        public System.Collections.Concurrent.BlockingCollection<Request> Requests { get; } = new();

        public Peer()
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = await _listener.GetContextAsync(); } catch { return; }
                    // The body is read to the end before replying, so Requests holds the full
                    // posted content.
                    using (var reader = new StreamReader(c.Request.InputStream))
                        Requests.Add(new Request(c.Request.Url.Query, reader.ReadToEnd()));
                    c.Response.StatusCode = 200;
                    // Closing the response sends the 200 to the caller.
                    c.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // The check lets a test call Dispose itself to make the node go silent, while its
            // using disposes again without error.
            if (_listener.IsListening)
                _listener.Close();
        }
    }
}
