using System.Text.Json;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class WebGuiReplyTests
{
    // WebGui.js reads a reply as a JSON list of {type, id, data}, applied in the order added.
    [Fact]
    public void ReplyIsTheJsonListTheBrowserScriptApplies()
    {
        var resp = new OzHttpResp();
        resp.AddAjaxUpdate("gpc1", "<div id=\"gpc1\">old</div>");
        resp.ExecuteInCurrentResponse("first();");
        resp.AddStyle("gpc2", "color: red;");
        resp.AddAjaxUpdate("gpc1", "<div id=\"gpc1\">new</div>");
        resp.NavigateTo("/?a=Home");

        var items = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(resp.ToJson());

        Assert.Equal(new[] { "Execute", "Style", "Update", "Execute" }, items.Select(x => x["type"]));
        Assert.Equal(new[] { null, "gpc2", "gpc1", null }, items.Select(x => x["id"]));
        Assert.Equal("<div id=\"gpc1\">new</div>", items[2]["data"]);
        Assert.Equal("color: red;", items[1]["data"]);
        Assert.Equal("window.location.href=\"/?a=Home\";", items[3]["data"]);
    }

    // The web server's listener waits for requests on threads of its own: its 20 waiting loops
    // held thread-pool threads for good, so after a start timers and callbacks on the pool (the
    // media timer's 20 ms tick of a call's audio) waited until the pool had grown past them.
    [Fact]
    public async Task TheListenerAnswersWithoutHoldingThreadPoolThreads()
    {
        int port = EmailServerTests.FreePort();
        ThreadPool.GetAvailableThreads(out int freeBefore, out _);
        var listener = new OzHttpListenerDotNet();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.OnContextAvailable += (s, e) => e.Context.Response.Close(new byte[] { 79, 75 }, false);
        listener.Start();
        listener.BeginGettingContext();
        try
        {
            await Task.Delay(2000);
            ThreadPool.GetAvailableThreads(out int freeAfter, out _);
            Assert.True(freeBefore - freeAfter < 3, (freeBefore - freeAfter) + " pool threads held");
            using var http = new HttpClient();
            Assert.Equal("OK", await http.GetStringAsync("http://127.0.0.1:" + port + "/"));
        }
        finally { listener.Stop(); }
    }
}
