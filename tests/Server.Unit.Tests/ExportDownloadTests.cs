/*
 * Exported, uploaded and content-viewer files come back through the web GUI's request filters over
 * real HTTP on a free local port. Each test writes a uniquely named file under the data directory
 * and registers a session for "admin". It then sends the request and hands the one incoming
 * listener context to a filter by hand. The finally blocks remove the session and delete the file,
 * so the shared session manager and data directory are left as they were.
 */
using System.Net;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Download links of exported files (the Address Book's exported-files grid builds them with
/// OzGPC_DownloadHyperlink, as "/Exported/&lt;file&gt;"): the web GUI's static content filter sends
/// the linked file to a logged-in browser and to no other.
/// </summary>
public class ExportDownloadTests
{
    /// <summary>
    /// A null sessionId sends no cookie at all, which is how the logged-out case is tested.
    /// </summary>
    static async Task<HttpResponseMessage> Get(string href, string sessionId)
    {
        int port = EmailServerTests.FreePort();
        using var web = new HttpListener();
        web.Prefixes.Add($"http://127.0.0.1:{port}/");
        web.Start();
        using var client = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Get, new Uri($"http://127.0.0.1:{port}{href}"));
        if (sessionId != null)
            request.Headers.Add("Cookie", OzHttpSession.CookieName + "=" + sessionId);
        // The send is started but not awaited: nothing answers until the filter processes the
        // context. Awaiting it before GetContextAsync would hang the test.
        var getting = client.SendAsync(request);
        // The filter must return true, claiming the request, or the test fails here before any
        // response is read.
        Assert.True(OzHttpRequestFilterStaticContent.Instance.ProcessHttpRequest(new OzHttpListenerContextDotNet(await web.GetContextAsync())));
        return await getting;
    }

    [Fact]
    public async Task AnExportedFilesDownloadLinkSendsTheFileToALoggedInUserOnly()
    {
        string dir = Path.Combine(ZenbeNex.DataDir, "Exported");
        Directory.CreateDirectory(dir);
        // The GUID keeps repeated runs from sharing a file. The space in the name ends up
        // percent-encoded on the wire by Uri, so the filter has to decode it to find the file.
        string file = Path.Combine(dir, "book " + Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllText(file, "Id,Name\n1,Alice\n");
        var session = new OzHttpSession { UserID = "admin" };
        // Only an ID known to the session manager makes the cookie count as logged in.
        OzHttpSessionManager.Instance.Add(session);
        try
        {
            var link = new OzGPC_DownloadHyperlink(file);
            Assert.StartsWith("/Exported/book ", link.Href);

            var response = await Get(link.Href, session.ID);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Id,Name\n1,Alice\n", await response.Content.ReadAsStringAsync());
            // The same link with no cookie gets 403, not the file.
            Assert.Equal(HttpStatusCode.Forbidden, (await Get(link.Href, null)).StatusCode);
        }
        finally
        {
            OzHttpSessionManager.Instance.Remove(session);
            File.Delete(file);
        }
    }

    // An address book named "Team #1" is exported to a file whose name holds a hash.
    [Fact]
    public async Task AnExportedFilesDownloadLinkSendsAFileWhoseNameHasAHash()
    {
        string dir = Path.Combine(ZenbeNex.DataDir, "Exported");
        Directory.CreateDirectory(dir);
        // A raw '#' in a URL starts a fragment that HttpClient does not send. The file's content
        // only comes back if the href percent-encodes it.
        string file = Path.Combine(dir, "Team #1_" + Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllText(file, "Id,Name\n1,Alice\n");
        var session = new OzHttpSession { UserID = "admin" };
        OzHttpSessionManager.Instance.Add(session);
        try
        {
            var response = await Get(new OzGPC_DownloadHyperlink(file).Href, session.ID);
            Assert.Equal("Id,Name\n1,Alice\n", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            OzHttpSessionManager.Instance.Remove(session);
            File.Delete(file);
        }
    }

    [Fact]
    public async Task AnAudioPlayersFileIsSentToALoggedInUser()
    {
        string dir = Path.Combine(ZenbeNex.DataDir, "Uploads");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "voice" + Guid.NewGuid().ToString("N") + ".mp3");
        // The bytes only need to round-trip; they need not be a playable MP3.
        File.WriteAllText(file, "ID3");
        var session = new OzHttpSession { UserID = "admin" };
        OzHttpSessionManager.Instance.Add(session);
        try
        {
            var player = new OzGPC_AudioFileInput(file);
            // RelativePath has no leading slash, so one is added to make a request path.
            var response = await Get("/" + player.RelativePath, session.ID);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("ID3", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            OzHttpSessionManager.Instance.Remove(session);
            File.Delete(file);
        }
    }

    [Fact]
    public void AnAudioPlayerGivenItsOwnFileAgainKeepsIt()
    {
        string dir = Path.Combine(ZenbeNex.DataDir, "Uploads");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "voice" + Guid.NewGuid().ToString("N") + ".mp3");
        File.WriteAllText(file, "ID3");
        try
        {
            var player = new OzGPC_AudioFileInput(file);
            // Setting the player's own current file again must leave that file on disk.
            player.SetValue(file);
            Assert.True(File.Exists(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    // The chat's content viewer answers an upload with the file's view link; the browser asks for
    // it with the space in the name percent-encoded.
    [Fact]
    public async Task AContentViewLinkSendsAFileWhoseNameHasASpace()
    {
        int port = EmailServerTests.FreePort();
        using var web = new HttpListener();
        web.Prefixes.Add($"http://127.0.0.1:{port}/");
        web.Start();
        using var client = new HttpClient();
        // Same start-then-dispatch pattern as Get, but through the content viewer filter and with
        // no session cookie.
        async Task<HttpResponseMessage> Send(HttpRequestMessage request)
        {
            var sending = client.SendAsync(request);
            Assert.True(OzHttpRequestFilterContentViewer.Instance.ProcessHttpRequest(new OzHttpListenerContextDotNet(await web.GetContextAsync())));
            return await sending;
        }
        string text = new string('x', 300), name = "note " + Guid.NewGuid().ToString("N")[..6] + ".txt";
        // The file name travels escaped in the query string. The reply body is the view link,
        // which ends in the unescaped name.
        var upload = await Send(new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{port}/content_upload?src=t&file={Uri.EscapeDataString(name)}") { Content = new StringContent(text) });
        string link = await upload.Content.ReadAsStringAsync();
        Assert.EndsWith("/" + name, link);

        // Uri percent-encodes the link's space, so the viewer must decode the path to serve the
        // 300 characters back.
        var response = await Send(new HttpRequestMessage(HttpMethod.Get, new Uri($"http://127.0.0.1:{port}{link}")));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(text, await response.Content.ReadAsStringAsync());
    }
}
