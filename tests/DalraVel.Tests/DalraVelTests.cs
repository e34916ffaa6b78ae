using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DalraVel;
using Xunit;

namespace DalraVel.Tests;

/// <summary>
/// The tool is started as a user starts it; a local listener stands in for the web server and
/// records what the tool sent.
/// </summary>
public class DalraVelTests
{
    static (int exit, string output) RunTool(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Path.GetTempPath() };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DalraVel.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi);
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }

    /// <summary>Answers one request with the body given and hands back method, path+query and request body.</summary>
    static (string url, Task<(string method, string pathAndQuery, string body)> request) Serve(string responseBody)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        var request = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            var bytes = System.Text.Encoding.UTF8.GetBytes(responseBody);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
            listener.Stop();
            return (ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, body);
        });
        return ("http://127.0.0.1:" + port + "/", request);
    }

    [Fact]
    public async Task GetFillsInTheHardwareIdAndWritesTheBodyToTheOutputFile()
    {
        var (url, request) = Serve("the body");
        var outFile = Path.Combine(Path.GetTempPath(), "dalravel-" + Guid.NewGuid().ToString("N"), "out.txt");

        var (exit, _) = RunTool(url + "?hw=${HARDWAREID}", "-o", outFile);

        Assert.Equal(0, exit);
        var (method, pathAndQuery, _) = await request;
        Assert.Equal(("GET", "/?hw=" + OzHardware.Instance.ID), (method, pathAndQuery));
        // -o creates the missing folder.
        Assert.Equal("the body", File.ReadAllText(outFile));
    }

    [Fact]
    public async Task PostSendsTheQueryAsTheFormAndPnameNamesTheStation()
    {
        var (url, request) = Serve("ok");

        var (exit, output) = RunTool(url + "reg?a=1&st=${STATIONID}&x=y", "-post", "-pname", "my app");

        var (method, pathAndQuery, body) = await request;
        Assert.Equal(0, exit);
        Assert.Equal(("POST", "/reg"), (method, pathAndQuery));
        Assert.Equal("a=1&st=" + OzHardware.Instance.ID + "_MY_APP&x=y", body);
        // The response goes to the console.
        Assert.Contains("Response received: ok", output);
    }

    [Fact]
    public void ExitCodes()
    {
        // No arguments: the tool does nothing.
        Assert.Equal(0, RunTool().exit);
        // Only http and https URLs are taken: ERROR_INVALID_URI (-1).
        Assert.Equal(255, RunTool("ftp://127.0.0.1/file?hw=${HARDWAREID}").exit);
        // -post needs a '?' to split the URL from the form: ERROR_REQUEST_FAIL (-2), before any request.
        Assert.Equal(254, RunTool("http://127.0.0.1:1/", "-post").exit);
        // The output path runs through a file: ERROR_FILE_WRITE_FAIL (-3).
        var (url, _) = Serve("body");
        var file = Path.GetTempFileName();
        Assert.Equal(253, RunTool(url, "-o", Path.Combine(file, "out.txt")).exit);
    }
}
